/*
 * Maps source folder and document items onto a file-system destination, and finds the destination
 * parent folder for emails, contacts and other items saved as files. Each path follows the same
 * steps. It looks up the parent by the item's ParentItemID and falls back to the ROOT folder when
 * that lookup returns null. It replaces characters invalid in file names with underscores and
 * trims the name to a length budget. It moves the item under ROOT when the parent path plus the
 * name would exceed the configured maximum path length. The parent-folder helpers return the
 * folder and hand back the cleaned name through their ref argument.
 */
using PrinoVex.Web.Common;
using PrinoVex.Web.DataProvider.Model.User;
using System;
using System.IO;
using System.Text.RegularExpressions;

using PrinoVex.Web.DataProvider.Model;

#pragma warning disable CS1570 // XML comment has badly formed XML
#pragma warning disable CS1591 // Missing XML comment for publicly visible type or member
namespace PrinoVex.Web.MigrationHandler.Converter
{
	
	/// <summary>
	/// Folder lookups go through the inherited GetFolder, called with either a source parent ID or
	/// the literal "ROOT".
	/// </summary>
	public class ProviderToFileSystem : BaseConverter
	{
		/// <summary>
		/// Regex for Invalid FileNames Charater
		/// </summary>
		private static readonly Regex InvalidFileNameChars = new Regex("[" + Regex.Escape(new string(Path.GetInvalidFileNameChars())) + "]", RegexOptions.Compiled | RegexOptions.Singleline | RegexOptions.CultureInvariant);
		
		/// <summary>
		/// Convert Folder Item
		/// </summary>
		/// <param name="SourceFolderItem"></param>
		/// <param name="ConverterParam"></param>
		/// <returns></returns>
		public override FolderItem Convert(FolderItem SourceFolderItem, ConverterParam ConverterParam)
		{
			// Skip the read-only Google contact groups
			if (ConverterParam.CategoryType == DataProvider.Model.CategoryType.Contact && IsGoogleContactGroup(SourceFolderItem))
                return null;

			// Only the code inside this try is wrapped, so an exception from the Google contact
			// group check above propagates unchanged.
			try
			{
				// Sets the name budget to the maximum file name length minus the destination email
				// ID length minus ten. With a limit of 255 and a 20-character ID, names are
				// trimmed to 225 characters.
				int MaxFileNameAllowed = ConverterParam.MigrationSettings.Document.MaxFileNameLength - ConverterParam.DestinationEmailID.Length - 10;
				Folder ParentFolder = null;
				// Mailbox folders get their parent from HandlerHelper; every other category looks
				// up the source parent ID directly.
				if (ConverterParam.CategoryType == CategoryType.MailBox)
				{
					ParentFolder = HandlerHelper.GetEmailDestinationParentFolder(SourceFolderItem, ConverterParam);
				}
				else
					ParentFolder = GetFolder(SourceFolderItem.ParentItemID, ConverterParam);
				

				if (ParentFolder == null) //For Exceptional case
					ParentFolder = GetFolder("ROOT", ConverterParam);

				
				// Every invalid file-name character becomes an underscore before trimming, so a
				// source name "a/b" becomes "a_b".
				string FolderName = InvalidFileNameChars.Replace(SourceFolderItem.ItemName, "_").TrimFolderName(MaxFileNameAllowed);
				if (ParentFolder != null)
				{
					// Builds the path the folder would get under its parent. A 250-character
					// parent path plus the separator and a 15-character name gives 266, which
					// exceeds a limit of 260 and moves the folder under ROOT. The ROOT path is not
					// checked again.
					var ExpectedFolderPath = HandlerHelper.GetFolderDestinationPath(ParentFolder) + "\\" + FolderName;
					if (ExpectedFolderPath.Length > ConverterParam.MigrationSettings?.Document.MaxPathLength)
					{
						ParentFolder = GetFolder("ROOT", ConverterParam);
					}
				}
				else
				{
					ParentFolder = GetFolder("ROOT", ConverterParam);
				}
				// Keeps the source ID, dates and folder type. ParentItemID points at the chosen
				// parent's destination ID, or at "ROOT" when even the ROOT lookup returned null.
				return new FolderItem(ConverterParam.DestinationEmailID, SourceFolderItem.Item)
				{
					ItemID = SourceFolderItem.ItemID,
					ItemName = FolderName,
					ItemDateTime = SourceFolderItem.ItemDateTime,
					ItemCreatedDateTime = SourceFolderItem.ItemCreatedDateTime,
					FolderType = SourceFolderItem.FolderType,
					ParentItemID = (ParentFolder == null) ? "ROOT" : ParentFolder.DestinationID,

				};
			}
			catch (Exception ex)
			{
				// Any failure in the steps above surfaces as a ConvertException with
				// GENERAL_CONVERT_FAILURE and the original exception as its cause.
				throw new ConvertException("Error convert Folder item", new Error(ErrorCode.GENERAL_CONVERT_FAILURE, ex));
			}
		}

		/// <summary>
		/// Convert Document Item
		/// </summary>
		/// <param name="SourceDocumentItem"></param>
		/// <param name="ConverterParam"></param>
		/// <returns></returns>
		public override DocumentItem Convert(DocumentItem SourceDocumentItem, ConverterParam ConverterParam)
		{
			try
			{
				// Uses the same name budget and ROOT fallbacks as the folder conversion, but trims
				// the name with TrimFileName instead of TrimFolderName.
				int MaxFileNameAllowed = ConverterParam.MigrationSettings.Document.MaxFileNameLength - ConverterParam.DestinationEmailID.Length - 10;
				var ParentFolder = GetFolder(SourceDocumentItem.ParentItemID, ConverterParam);
				if (ParentFolder == null) //For Exceptional case
					ParentFolder = GetFolder("ROOT", ConverterParam);
				string DocumentName = InvalidFileNameChars.Replace(SourceDocumentItem.ItemName, "_").TrimFileName(MaxFileNameAllowed);
				if (ParentFolder != null)
				{
					var ExpectedFolderPath = HandlerHelper.GetFolderDestinationPath(ParentFolder) + "\\" + DocumentName;
					if (ExpectedFolderPath.Length > ConverterParam.MigrationSettings?.Document.MaxPathLength)
					{
						ParentFolder = GetFolder("ROOT", ConverterParam);
					}
				}
				else
				{
					ParentFolder = GetFolder("ROOT", ConverterParam);
				}
				// The extension derived from the MIME type is appended after trimming and after
				// the path check, so neither length limit counts it.
				if (SourceDocumentItem.MimeType != null)
					DocumentName += SourceDocumentItem.MimeType.GetFileExtension(DocumentName);
				return new DocumentItem(ConverterParam.DestinationEmailID, SourceDocumentItem.Item)
				{
					ItemID = SourceDocumentItem.ItemID,
					ItemName = DocumentName,
					ItemDateTime = SourceDocumentItem.ItemDateTime,
					SizeEstimate = SourceDocumentItem.SizeEstimate,
					IsPartialData = SourceDocumentItem.IsPartialData,
					ParentItemID = (ParentFolder == null) ? "ROOT" : ParentFolder.DestinationID,
					IsEOF = SourceDocumentItem.IsEOF,
					IsNewVersion = SourceDocumentItem.IsNewVersion,
					ItemCreatedDateTime = SourceDocumentItem.ItemCreatedDateTime
				};
			}
			catch (Exception ex)
			{
				throw new ConvertException("Error convert Document item", new Error(ErrorCode.GENERAL_CONVERT_FAILURE, ex));
			}
		}

		/// <summary>
		/// Just return as it is
		/// </summary>
		/// <param name="UserItem"></param>
		/// <param name="converterParam"></param>
		/// <returns></returns>
		public override UserItem Convert(UserItem UserItem, ConverterParam converterParam)
		{
			// User items pass through unchanged, and the same instance is returned.
			return UserItem;
		}

		/// <summary>
		/// Get Email Parent Folder
		/// </summary>
		/// <param name="SourceEmailItem"></param>
		/// <param name="ConverterParam"></param>
		/// <param name="EmailFileName"></param>
		/// <returns></returns>
		public Folder GetEmailParentFolder(EmailItem SourceEmailItem, ConverterParam ConverterParam, ref string EmailFileName)
		{
			// The caller passes the proposed email file name by ref and gets back the sanitized,
			// trimmed name along with the parent folder.
			int MaxFileNameAllowed = ConverterParam.MigrationSettings.Document.MaxFileNameLength - ConverterParam.DestinationEmailID.Length - 10;
			Folder ParentFolder = null;
			ParentFolder = GetFolder(SourceEmailItem.ParentItemID, ConverterParam);
			if (ParentFolder == null) //For Exceptional case
				ParentFolder = GetFolder("ROOT", ConverterParam);
			EmailFileName = InvalidFileNameChars.Replace(EmailFileName, "_").TrimFileName(MaxFileNameAllowed);
			var ExpectedFolderPath = HandlerHelper.GetFolderDestinationPath(ParentFolder) + "\\" + EmailFileName;
			if (ExpectedFolderPath.Length > ConverterParam.MigrationSettings?.Document.MaxPathLength)
			{
				ParentFolder = GetFolder("ROOT", ConverterParam);
			}
			return ParentFolder;
		}

		/// <summary>
		/// Get Contact Parent Folder
		/// </summary>
		/// <param name="SourceContactItem"></param>
		/// <param name="ConverterParam"></param>
		/// <param name="ContactFileName"></param>
		/// <returns></returns>
		public Folder GetContactParentFolder(ContactItem SourceContactItem, ConverterParam ConverterParam, ref string ContactFileName)
		{
			// Follows the same steps as GetEmailParentFolder, applied to a contact's parent ID and
			// file name.
			int MaxFileNameAllowed = ConverterParam.MigrationSettings.Document.MaxFileNameLength - ConverterParam.DestinationEmailID.Length - 10;
			Folder ParentFolder = null;
			ParentFolder = GetFolder(SourceContactItem.ParentItemID, ConverterParam);
			if (ParentFolder == null) //For Exceptional case
				ParentFolder = GetFolder("ROOT", ConverterParam);
			ContactFileName = InvalidFileNameChars.Replace(ContactFileName, "_").TrimFileName(MaxFileNameAllowed);
			var ExpectedFolderPath = HandlerHelper.GetFolderDestinationPath(ParentFolder) + "\\" + ContactFileName;
			if (ExpectedFolderPath.Length > ConverterParam.MigrationSettings?.Document.MaxPathLength)
			{
				ParentFolder = GetFolder("ROOT", ConverterParam);
			}
			return ParentFolder;
		}

		/// <summary>
		/// Get Parent Folder
		/// </summary>
		/// <param name="SourceItem"></param>
		/// <param name="ConverterParam"></param>
		/// <param name="CalendarFileName"></param>
		/// <returns></returns>
		public Folder GetParentFolder(object SourceItem, ConverterParam ConverterParam, ref string CalendarFileName)
		{
			// Reads ParentItemID by reflection, so any item whose type has a public string
			// ParentItemID property can be passed. For a type without that property, GetProperty
			// returns null and this line throws.
			string ParentItemID = (string)SourceItem.GetType().GetProperty("ParentItemID").GetValue(SourceItem);
			int MaxFileNameAllowed = ConverterParam.MigrationSettings.Document.MaxFileNameLength - ConverterParam.DestinationEmailID.Length - 10;
			Folder ParentFolder = null;
			ParentFolder = GetFolder(ParentItemID, ConverterParam);
			if (ParentFolder == null) //For Exceptional case
				ParentFolder = GetFolder("ROOT", ConverterParam);
			// A null or empty file name defaults to the parent folder's source name before it is
			// cleaned and trimmed.
			if (string.IsNullOrEmpty(CalendarFileName))
				CalendarFileName = ParentFolder.SourceName;
			CalendarFileName = InvalidFileNameChars.Replace(CalendarFileName, "_").TrimFileName(MaxFileNameAllowed);
			var ExpectedFolderPath = HandlerHelper.GetFolderDestinationPath(ParentFolder) + "\\" + CalendarFileName;
			if (ExpectedFolderPath.Length > ConverterParam.MigrationSettings?.Document.MaxPathLength)
			{
				ParentFolder = GetFolder("ROOT", ConverterParam);
			}
			return ParentFolder;




		}

		/// <summary>
		/// Method for skip google read only contact group folders
		/// </summary>
		/// <param name="SourceFodlerItem"></param>
		/// <returns>return bool value</returns>
		public bool IsGoogleContactGroup(FolderItem SourceFodlerItem)
		{
			// The owner's email must contain '@'. Its local part and domain rebuild the contact
			// groups feed prefix, with the '@' written as %40.
			string[] UserEmailID = SourceFodlerItem.UserEmailID.Split('@');			
			string ContactFolderID = @"http://www.google.com/m8/feeds/groups/" + UserEmailID[0] +"%40"+ UserEmailID[1] + "/base/";
			if (SourceFodlerItem.ItemID.Contains(ContactFolderID))
			{
				string Folder1 = ContactFolderID + @"f";
				string Folder2 = ContactFolderID + @"e";
				string Folder3 = ContactFolderID + @"d";
				// Returns true only when the ID exactly equals the prefix followed by one of the
				// three fixed letters. Other groups under the same prefix, or IDs with further
				// text after the letter, return false.
				if (SourceFodlerItem.ItemID == Folder1 || SourceFodlerItem.ItemID == Folder2 || SourceFodlerItem.ItemID == Folder3)
				{
					return true;
				}
			}
			return false;

		}
	}
}
