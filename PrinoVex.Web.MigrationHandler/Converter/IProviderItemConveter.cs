/*
 * Defines what a converter provides. Given a ConverterParam, it maps each kind of source item
 * (user, email, folder, document, calendar, contact) to its destination form. It also resolves
 * source folders, users, groups and resource emails to their destination counterparts.
 * UserCollection and GroupCollection are settable lists of users and groups that the implementer
 * holds. ConvertEMLMime produces a document item from an email item.
 */
using PrinoVex.Web.Common;
using PrinoVex.Web.DataProvider.Model.Migration;
using PrinoVex.Web.DataProvider.Model.User;
using System.Collections.Generic;

namespace PrinoVex.Web.MigrationHandler.Converter
{
	public interface IProviderItemConveter
	{
        List<User> UserCollection { get; set; }
        List<Group> GroupCollection { get; set; }
        Folder GetFolder(string SourceID,ConverterParam ConverterParam);
        User GetUser(string SourceUserEmail);
        Group GetGroup(string SourceGroupEmail);
        string GetMappingResourceEmail(string SourceEmail);
		UserItem Convert(UserItem UserItem, ConverterParam ConverterParam);
		EmailItem Convert(EmailItem EmailItem, ConverterParam ConverterParam);
		FolderItem Convert(FolderItem FolderItem, ConverterParam ConverterParam);
		DocumentItem Convert(DocumentItem DocumentItem, ConverterParam ConverterParam);
		CalendarItem Convert(CalendarItem CalendarItem,ConverterParam ConverterParam);
		ContactItem Convert(ContactItem ContactItem, ConverterParam ConverterParam);
		DocumentItem ConvertEMLMime(EmailItem SourceEmailItem, ConverterParam ConverterParam);
	}
}
