using PrinoVex.Web.Common;
using PrinoVex.Web.DataProvider.Model.User;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Domino;
using PrinoVex.Web.DataProvider.Model;

namespace PrinoVex.Web.MigrationHandler.Converter
{
	/// <summary>
	/// Converter for Lotus Notes that maps Notes names to SMTP addresses.
	/// </summary>
	public class ProviderToLotusNotes : BaseConverter
    {
		List<CNUser> Users;
		/// <summary>
		/// This method will read the first value of the given item of input document as string
		/// </summary>
		/// <param name="NoteDocument"></param>
		/// <param name="key"></param>
		/// <returns></returns>
		protected string ReadAttribute(NotesDocument NoteDocument,string key)
        {
            // Returns only the first value of a multi-value item; a null first value gives an
            // empty string.
            if (((object[])NoteDocument.GetItemValue(key))[0] != null)
                return ((object[])NoteDocument.GetItemValue(key))[0] as string;
            return string.Empty;
        }
        /// <summary>
        /// This method will read the string dates
        /// </summary>
        /// <param name="NoteDocument"></param>
        /// <param name="key"></param>
        /// <returns></returns>
        protected DateTime ReadDates(NotesDocument NoteDocument, string key)
        {
            DateTime date = DateTime.MinValue;
            // DBNull or an empty value gives DateTime.MinValue, which callers must treat as no
            // date.
            if (!((object[])NoteDocument.GetItemValue(key))[0].Equals(System.DBNull.Value) && !string.IsNullOrEmpty(((object[])NoteDocument.GetItemValue(key))[0].ToString()))
                date = (DateTime)((object[])NoteDocument.GetItemValue(key))[0];
            return date;
        }

		public string GetMappingResourceSMTP(string Source)
		{
			string Resource = Source;
			// Matches names shaped like name/org%domain, which are rewritten into canonical CN
			// form before lookup.
			if (Regex.IsMatch(Source, @"^([a-zA-Z0-9_\-\.]+)\/([a-zA-Z0-9_\-\.]+)%([a-zA-Z0-9_\-\.]+)", RegexOptions.IgnoreCase))
			{
				// E.g. John_Doe/Acme%Mail becomes CN=John Doe/O=Acme, the text after the last %
				// being removed.
				string CNValue = ("CN=" + Source).Replace("/","/O=").Replace("_"," ");
				Resource = CNValue.Remove(CNValue.LastIndexOf("%"));
			}

			CNUser MappedUser = GetUserList().Where(user => user.CNValue == Resource).FirstOrDefault();
			// Unmapped names are returned unchanged.
			Resource = (MappedUser == null) ? Source : MappedUser.SMTPAddress;
			return Resource;
		}
		private List<CNUser> GetUserList()
		{
			// The mapping file is read once and cached when fully read; an absent file leaves an
			// empty list that is never reloaded.
			if (Users == null)
			{
				List<CNUser> UserList = new List<CNUser>();
				var AppDataPath = Helper.GetAppDataFolderPath();
				var CNFile = Path.Combine(AppDataPath, "CNValueMapping.csv");
				if (File.Exists(CNFile))
				{
					using (var reader = new StreamReader(CNFile))
					{
						while (!reader.EndOfStream)
						{
							// Each line must hold at least two comma-separated values, CN then
							// SMTP address; a shorter line throws.
							string[] Values = reader.ReadLine().Split(',');
							CNUser user = new CNUser()
							{
								CNValue = Values[0],
								SMTPAddress = Values[1]
							};
							UserList.Add(user);
						}
					}
				}
				Users = UserList;
			}
			return Users;
		}
		private class CNUser
		{
			internal string CNValue { get; set; }
			internal string SMTPAddress { get; set; }
		}
	}
}
