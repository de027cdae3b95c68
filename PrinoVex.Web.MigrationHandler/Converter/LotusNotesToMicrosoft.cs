/*
 * Converts items read from Notes documents into Microsoft destination objects: folders into Graph
 * contact folders, mail folders, calendars or drive items; contacts into Graph contacts; mail into
 * Exchange Web Services messages; and calendar entries into Graph events. Each converted object is
 * wrapped in the same item wrapper type as its source, keyed by the destination mailbox id from
 * ConverterParam, with the source path copied across. Most converters resolve ParentItemID through
 * GetFolder and fall back to "ROOT" when the parent has no destination id. Field values come from
 * GetItemValue, taking element 0 of the returned object array, or from the inherited ReadAttribute
 * and ReadDates helpers. Addresses pass through GetMappingResourceSMTP, and event organizers and
 * attendees also pass through GetMappingResourceEmail.
 */
using Microsoft.Exchange.WebServices.Data;
using Microsoft.Graph;
using PrinoVex.Web.Common;
using PrinoVex.Web.DataProvider.Model.User;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace PrinoVex.Web.MigrationHandler.Converter
{
    /// <summary>
    /// Declares no fields of its own. Everything it needs arrives through ConverterParam or through
    /// lookups such as GetFolder, GetUser and GetGroup, so a converted item depends only on its
    /// source item and on what those lookups return at call time.
    /// </summary>
    public class LotusNotesToMicrosoft : ProviderToLotusNotes
    {
        #region Folder
        /// <summary>
        /// Chooses the destination container type from the source FolderType. The contact, meeting
        /// and document cases return from inside the switch. Only the Dataset case breaks out and
        /// reaches the final return. Any other FolderType falls through and returns null, so
        /// callers must handle a null result. Every exception, including one from the helpers, is
        /// rethrown as a ConvertException.
        /// </summary>
        public override FolderItem Convert(FolderItem SourceFolderItem, ConverterParam converterParam)
        {
            FolderItem ConvertedFolderItem = null;
            string stringTrimFolderName = null;
            try
            {
                switch (SourceFolderItem.FolderType)
                {
                    case FolderType.ContactDataModel:
                        {
                            Microsoft.Graph.ContactFolder ConvertedFolder = new Microsoft.Graph.ContactFolder();
                            stringTrimFolderName = SourceFolderItem.ItemName;
                            // The name is cut to the contact limit before the standard-name
                            // lookup, so that lookup sees the trimmed text rather than the full
                            // source name.
                            stringTrimFolderName = stringTrimFolderName.TrimFolderName(converterParam.MigrationSettings.Contact.MaxFolderNameLength);
                            stringTrimFolderName = GetStandardFolderName(stringTrimFolderName);
                            ConvertedFolder.DisplayName = stringTrimFolderName;

                            // Contact folders are always created under ROOT. GetFolder is not
                            // consulted, so source nesting is flattened, and the source FolderType
                            // is kept unchanged.
                            return new FolderItem(converterParam.DestinationEmailID, ConvertedFolder)
                            {
                                FolderType = SourceFolderItem.FolderType,
                                ItemName = ConvertedFolder.DisplayName,
                                Path = SourceFolderItem.Path,
                                ParentItemID = "ROOT",
                                ItemDateTime = SourceFolderItem.ItemDateTime,
                                ItemCreatedDateTime = SourceFolderItem.ItemCreatedDateTime
                            };
                        }
                    case FolderType.Dataset:
                        {
                            MailFolder ConvertedFolder = new MailFolder();
                            // The wrapper is built around the MailFolder before its name is known.
                            // DisplayName is set on that same object further down, so the wrapper
                            // and the Graph folder end with the same name.
                            ConvertedFolderItem = new FolderItem(converterParam.DestinationEmailID, ConvertedFolder);

                            stringTrimFolderName = SourceFolderItem.ItemName;
                            stringTrimFolderName = stringTrimFolderName.TrimFolderName(converterParam.MigrationSettings.Email.MaxFolderNameLength);
                            ConvertedFolderItem.Path = SourceFolderItem.Path;
                            // The parent's destination id exists only once that parent has been
                            // migrated. Parents therefore need converting before their children,
                            // or the child lands at ROOT.
                            var ParentFolderDoc = GetFolder(SourceFolderItem.ParentItemID, converterParam);
                            ConvertedFolderItem.ParentItemID = ParentFolderDoc?.DestinationID == null ? "ROOT" : ParentFolderDoc.DestinationID;
                            // Standard names are applied only to top-level mail folders. For
                            // example, "sent" under ROOT becomes "Sent Items", while a folder
                            // named "sent" under a migrated parent keeps "sent".
                            ConvertedFolderItem.ItemName = ConvertedFolder.DisplayName =
                                ConvertedFolderItem.ParentItemID == "ROOT" ? GetStandardFolderName(stringTrimFolderName) : stringTrimFolderName;
                            ConvertedFolderItem.ItemDateTime = SourceFolderItem.ItemDateTime;
                            ConvertedFolderItem.ItemCreatedDateTime = SourceFolderItem.ItemCreatedDateTime;
                            break;
                        }
                    case FolderType.Meetings:
                        {
                            Microsoft.Graph.Calendar ConvertedFolder = new Microsoft.Graph.Calendar();
                            stringTrimFolderName = SourceFolderItem.ItemName;
                            // The Graph Calendar's Name gets the trimmed name before the
                            // standard-name mapping, while the wrapper's ItemName gets the mapped
                            // one. For example, "notes" gives Name "notes" and ItemName "_Notes".
                            ConvertedFolder.Name = stringTrimFolderName = stringTrimFolderName.TrimFolderName(converterParam.MigrationSettings.Calendar.MaxFolderNameLength);
                            stringTrimFolderName = GetStandardFolderName(stringTrimFolderName);
                            return new FolderItem(converterParam.DestinationEmailID, ConvertedFolder)
                            {
                                FolderType = FolderType.CalendarDataModel,
                                ItemName = stringTrimFolderName,
                                Path = SourceFolderItem.Path,
                                ParentItemID = "ROOT",
                                ItemDateTime = SourceFolderItem.ItemDateTime,
                                ItemCreatedDateTime = SourceFolderItem.ItemCreatedDateTime
                            };
                        }
                    case FolderType.Document:
                        {
                            DriveItem ConvertedFolder = new DriveItem();
                            stringTrimFolderName = SourceFolderItem.ItemName;
                            // As in the calendar case, DriveItem.Name keeps the trimmed source
                            // name and only the wrapper's ItemName goes through
                            // GetStandardFolderName.
                            ConvertedFolder.Name = stringTrimFolderName = stringTrimFolderName.TrimFolderName(converterParam.MigrationSettings.Document.MaxFolderNameLength);
                            stringTrimFolderName = GetStandardFolderName(stringTrimFolderName);

                            return new FolderItem(converterParam.DestinationEmailID, ConvertedFolder)
                            {
                                FolderType = FolderType.Document,
                                ItemName = stringTrimFolderName,
                                Path = SourceFolderItem.Path,
                                ParentItemID = "ROOT",
                                ItemDateTime = SourceFolderItem.ItemDateTime,
                                ItemCreatedDateTime = SourceFolderItem.ItemCreatedDateTime
                            };
                        }
                }
            }
            catch (Exception ex)
            {
                // The original exception is kept inside the Error object with
                // ConverterConvertFolderItemError, so the cause survives the rethrow.
                throw new ConvertException("Error convert folder item", new PrinoVex.Web.Common.Error(ErrorCode.ConverterConvertFolderItemError, ex));
            }
            // Reached only by the Dataset case, which fills ConvertedFolderItem, or by an
            // unhandled FolderType, which leaves it null.
            return ConvertedFolderItem;
        }
        #endregion Folder

        #region Contacts
        /// <summary>
        /// The Notes document is taken from ContactItem.Item, so the caller must supply a
        /// NotesDocument there. The photo bytes are carried on the wrapper rather than set on the
        /// Graph contact.
        /// </summary>
        public override ContactItem Convert(ContactItem ContactItem, ConverterParam ConverterParam)
        {
            // The contact is built in three passes that all write to one StringBuilder. Source
            // fields with no Graph equivalent are gathered there as "name = value" lines, which are
            // then added to the personal notes.
            Microsoft.Graph.Contact DestinationContact = new Microsoft.Graph.Contact();
            Domino.NotesDocument SourceContact = (Domino.NotesDocument)ContactItem.Item;
            ContactItem ConvertedContactItem = new ContactItem(ConverterParam.DestinationEmailID, DestinationContact);
            var PropertySetInBody = new StringBuilder(1024);
            var ParentFolderDoc = GetFolder(ContactItem.ParentItemID, ConverterParam);
            // The contact lands in its migrated parent folder when GetFolder finds one with a
            // destination id, and otherwise in ROOT.
            ConvertedContactItem.ParentItemID = ParentFolderDoc?.DestinationID == null ? "ROOT" : ParentFolderDoc.DestinationID;
            ConvertedContactItem.Path = ContactItem.Path;
            // The order matters. GetPersonalDetails sets PersonalNotes from the "Comment" item,
            // and the append below adds to that text, so it must run first. The later passes only
            // add lines to the builder, and their lines appear in call order.
            GetPersonalDetails(SourceContact, DestinationContact, ref PropertySetInBody);
            GetContactAddresses(SourceContact, DestinationContact, ref PropertySetInBody);
            GetOtherContactProerties(SourceContact, DestinationContact, ref PropertySetInBody);
            // GetContactAddresses always appends a PagerNumber line, so this block always has at
            // least one entry. If PersonalNotes is null, string concatenation treats it as empty
            // and the notes start with the separator.
            DestinationContact.PersonalNotes += System.Environment.NewLine + "--------------------------------" + System.Environment.NewLine + " Missing Properties " + System.Environment.NewLine + System.Environment.NewLine + PropertySetInBody;
            ConvertedContactItem.Photobytes = ContactItem.Photobytes;
            return ConvertedContactItem;
        }

        private void GetOtherContactProerties(Domino.NotesDocument sourceContact, Microsoft.Graph.Contact destinationContact, ref StringBuilder propertySetInBody)
        {
            // Uses the first value of "Assistant" when it is a string. Otherwise it falls back to
            // "dspAssistant".
            destinationContact.AssistantName = ((object[])sourceContact.GetItemValue("Assistant"))[0] as string;
            // The ?? fallback fires only on null. An empty string from "Assistant" is kept, and
            // "dspAssistant" is then not read.
            destinationContact.AssistantName = destinationContact.AssistantName ?? ((object[])sourceContact.GetItemValue("dspAssistant"))[0] as string;

            // Created and LastModified come back as plain objects from the Notes document and are
            // cast straight to DateTime.
            destinationContact.CreatedDateTime = (DateTime)sourceContact.Created;
            destinationContact.LastModifiedDateTime = (DateTime)sourceContact.LastModified;

            // Each extra field is read twice, once for the test and once for the text. The `as
            // string` test means a value that is not a string adds no line, and empty strings are
            // skipped too.
            if (!string.IsNullOrEmpty(((object[])sourceContact.GetItemValue("Certificate"))[0] as string))
            {
                propertySetInBody.AppendLine(" Certificate = " + ((object[])sourceContact.GetItemValue("Certificate"))[0]);
            }
            if (!string.IsNullOrEmpty(((object[])sourceContact.GetItemValue("ShortName"))[0] as string))
            {
                propertySetInBody.AppendLine(" ShortName = " + ((object[])sourceContact.GetItemValue("ShortName"))[0]);
            }
            if (!string.IsNullOrEmpty(((object[])sourceContact.GetItemValue("MailDomain"))[0] as string))
            {
                propertySetInBody.AppendLine(" MailDomain = " + ((object[])sourceContact.GetItemValue("MailDomain"))[0]);
            }
            if (!string.IsNullOrEmpty(((object[])sourceContact.GetItemValue("AltFullNameSort"))[0] as string))
            {
                propertySetInBody.AppendLine(" AltFullNameSort = " + ((object[])sourceContact.GetItemValue("AltFullNameSort"))[0]);
            }
            if (!string.IsNullOrEmpty(((object[])sourceContact.GetItemValue("Blogsite"))[0] as string))
            {
                propertySetInBody.AppendLine(" Blogsite = " + ((object[])sourceContact.GetItemValue("Blogsite"))[0]);
            }
            if (!string.IsNullOrEmpty(((object[])sourceContact.GetItemValue("Briefcase"))[0] as string))
            {
                propertySetInBody.AppendLine(" Briefcase = " + ((object[])sourceContact.GetItemValue("Briefcase"))[0]);
            }
            if (!string.IsNullOrEmpty(((object[])sourceContact.GetItemValue("MailSystem"))[0] as string))
            {
                propertySetInBody.AppendLine(" MailSystem = " + ((object[])sourceContact.GetItemValue("MailSystem"))[0]);
            }
            if (!string.IsNullOrEmpty(((object[])sourceContact.GetItemValue("Location"))[0] as string))
            {
                propertySetInBody.AppendLine(" Location = " + ((object[])sourceContact.GetItemValue("Location"))[0]);
            }
            if (!string.IsNullOrEmpty(((object[])sourceContact.GetItemValue("Logo"))[0] as string))
            {
                propertySetInBody.AppendLine(" Logo = " + ((object[])sourceContact.GetItemValue("Logo"))[0]);
            }
        }


        private void GetContactAddresses(Domino.NotesDocument sourceContact, Microsoft.Graph.Contact destinationContact, ref StringBuilder propertySetInBody)
        {
            // The primary email comes from "MailAddress". It falls back to "InternetAddress" only
            // when the first value is null or not a string, not when it is empty.
            string emailAddress = ((object[])sourceContact.GetItemValue("MailAddress"))[0] as string;
            emailAddress = emailAddress ?? ((object[])sourceContact.GetItemValue("InternetAddress"))[0] as string;
            //Assign email types to destination contact
            var emailAddress1 = new Microsoft.Graph.EmailAddress() { Address = GetMappingResourceSMTP(emailAddress?.TrimStart('<').TrimEnd('>')) };
            // The first values of the "miscPhone1" and "miscPhone2" items become the second and
            // third email addresses. Unlike the first address, they keep any angle brackets.
            var emailAddress2 = new Microsoft.Graph.EmailAddress() { Address = GetMappingResourceSMTP(((object[])sourceContact.GetItemValue("miscPhone1"))[0] as string) };
            var emailAddress3 = new Microsoft.Graph.EmailAddress() { Address = GetMappingResourceSMTP(((object[])sourceContact.GetItemValue("miscPhone2"))[0] as string) };
            List<Microsoft.Graph.EmailAddress> lstEmailTypes = new List<Microsoft.Graph.EmailAddress>();
            // Only entries whose mapped address is non-empty are kept, in the order primary,
            // miscPhone1, miscPhone2. A contact with none of them gets an empty list rather than
            // null.
            if (!string.IsNullOrEmpty(emailAddress1.Address))
            {
                lstEmailTypes.Add(emailAddress1);
            }
            if (!string.IsNullOrEmpty(emailAddress2.Address))
            {
                lstEmailTypes.Add(emailAddress2);
            }
            if (!string.IsNullOrEmpty(emailAddress3.Address))
            {
                lstEmailTypes.Add(emailAddress3);
            }
            destinationContact.EmailAddresses = lstEmailTypes;
            //Source to Destination Business Address

            destinationContact.BusinessAddress = new PhysicalAddress()
            {
                City = ((object[])sourceContact.GetItemValue("OfficeCity"))[0] as string,
                State = ((object[])sourceContact.GetItemValue("OfficeState"))[0] as string,
                Street = ((object[])sourceContact.GetItemValue("OfficeStreetAddress"))[0] as string,
                PostalCode = ((object[])sourceContact.GetItemValue("OfficeZip"))[0] as string,
                CountryOrRegion = ((object[])sourceContact.GetItemValue("OfficeCountry"))[0] as string
            };

            //Source to Destination Phone Number
            string phoneNumber1 = ((object[])sourceContact.GetItemValue("OfficePhoneNumber"))[0] as string;
            // Falls back to "dspPhone" only when "OfficePhoneNumber" gave null or a value that is
            // not a string.
            phoneNumber1 = phoneNumber1 ?? ((object[])sourceContact.GetItemValue("dspPhone"))[0] as string;
            string phoneNumber2 = ((object[])sourceContact.GetItemValue("OfficePhoneNumber2"))[0] as string;

            // The list always has two entries. Missing numbers stay in it as null rather than
            // being dropped, unlike the email list above.
            destinationContact.BusinessPhones = new List<String>() { phoneNumber1, phoneNumber2 };

            //Source to destination Home Address
            destinationContact.HomeAddress = new PhysicalAddress()
            {
                Street = ((object[])sourceContact.GetItemValue("StreetAddress"))[0] as string,
                City = ((object[])sourceContact.GetItemValue("City"))[0] as string,
                State = ((object[])sourceContact.GetItemValue("State"))[0] as string,
                CountryOrRegion = ((object[])sourceContact.GetItemValue("Country"))[0] as string,
                PostalCode = ((object[])sourceContact.GetItemValue("Zip"))[0] as string,
            };

            //Source to destination mobile number
            destinationContact.MobilePhone = ((object[])sourceContact.GetItemValue("CellPhoneNumber"))[0] as string;
            // Same null-only fallback as the business phone, from "CellPhoneNumber" to
            // "dspCellPhone".
            destinationContact.MobilePhone = destinationContact.MobilePhone ?? ((object[])sourceContact.GetItemValue("dspCellPhone"))[0] as string;

            //Source to destination Home numbers
            destinationContact.HomePhones = new List<string>() {
            ((object[])sourceContact.GetItemValue("primaryPhoneNumber"))[0] as string,
            ((object[])sourceContact.GetItemValue("PhoneNumber"))[0] as string,
            };

            //Source to destination additional address
            destinationContact.OtherAddress = new PhysicalAddress()
            {
                Street = ((object[])sourceContact.GetItemValue("OtherStreetAddress"))[0] as string,
                City = ((object[])sourceContact.GetItemValue("OtherCity"))[0] as string,
                State = ((object[])sourceContact.GetItemValue("OtherState"))[0] as string,
                CountryOrRegion = ((object[])sourceContact.GetItemValue("OtherCountry"))[0] as string,
                PostalCode = ((object[])sourceContact.GetItemValue("OtherZip"))[0] as string
            };

            //Source to destination Additional fields

            string pager = ((object[])sourceContact.GetItemValue("dspPager"))[0] as string;
            // The pager falls back from "dspPager" to "PhoneNumber_6" on null.
            pager = pager ?? ((object[])sourceContact.GetItemValue("PhoneNumber_6"))[0] as string;
            // This line is added unconditionally. A contact with no pager still gets " PagerNumber
            // = " with an empty value.
            propertySetInBody.AppendLine(" PagerNumber = " + pager);

            // The value written is the second element of "HomePhoneNumber2" when the item has more
            // than one, otherwise "". The test below checks the first element, so a single value
            // such as ["555-1"] passes the test but writes an empty value.
            string homePhoneNumber2 = (((object[])sourceContact.GetItemValue("HomePhoneNumber2")).Length > 1) ? ((object[])sourceContact.GetItemValue("HomePhoneNumber2"))[1] as string : "";
            if (!string.IsNullOrEmpty(((object[])sourceContact.GetItemValue("HomePhoneNumber2"))[0] as string))
            {
                propertySetInBody.AppendLine(" HomePhoneNumber2 = " + homePhoneNumber2);
            }
            // Fax numbers have no Graph slot here and go into the notes only when their first
            // value is a non-empty string.
            if (!string.IsNullOrEmpty(((object[])sourceContact.GetItemValue("HomeFaxPhoneNumber"))[0] as string))
            {
                propertySetInBody.AppendLine(" HomeFaxPhoneNumber = " + ((object[])sourceContact.GetItemValue("HomeFaxPhoneNumber"))[0]);
            }
            if (!string.IsNullOrEmpty(((object[])sourceContact.GetItemValue("OfficeFAXPhoneNumber"))[0] as string))
            {
                propertySetInBody.AppendLine(" OfficeFAXPhoneNumber = " + ((object[])sourceContact.GetItemValue("OfficeFAXPhoneNumber"))[0]);
            }
        }
        private void GetPersonalDetails(Domino.NotesDocument SourceContact, Microsoft.Graph.Contact DestinationContact, ref StringBuilder PropertySetInBody)
        {
            // Each Graph field takes the first value of one Notes item. A value that is not a
            // string becomes null through the `as` cast.
            DestinationContact.NickName = ((object[])SourceContact.GetItemValue("AltFullName"))[0] as string;
            DestinationContact.GivenName = ((object[])SourceContact.GetItemValue("FirstName"))[0] as string;
            DestinationContact.MiddleName = ((object[])SourceContact.GetItemValue("MiddleInitial"))[0] as string;
            DestinationContact.Surname = ((object[])SourceContact.GetItemValue("LastName"))[0] as string;
            DestinationContact.SpouseName = ((object[])SourceContact.GetItemValue("Spouse"))[0] as string;
            // This assignment seeds PersonalNotes. Convert later appends the missing-properties
            // block to it, so it must stay an assignment that runs first.
            DestinationContact.PersonalNotes = ((object[])SourceContact.GetItemValue("Comment"))[0] as string;
            DestinationContact.CompanyName = ((object[])SourceContact.GetItemValue("CompanyName"))[0] as string;
            DestinationContact.BusinessHomePage = ((object[])SourceContact.GetItemValue("Website"))[0] as string;
            DestinationContact.Manager = ((object[])SourceContact.GetItemValue("Manager"))[0] as string;
            // Only the first "Children" value is used, wrapped in a one-element list. That element
            // may be null.
            DestinationContact.Children = new List<string>() { ((object[])SourceContact.GetItemValue("Children"))[0] as string };
            DestinationContact.Department = ((object[])SourceContact.GetItemValue("Department"))[0] as string;
            DestinationContact.Title = ((object[])SourceContact.GetItemValue("Title"))[0] as string;
            DestinationContact.JobTitle = ((object[])SourceContact.GetItemValue("JobTitle"))[0] as string;
            // Unlike the ?? fallbacks elsewhere, this one also fires on an empty JobTitle, moving
            // to the "DisplyJobTitle" item.
            if (string.IsNullOrEmpty(DestinationContact.JobTitle))
            {
                DestinationContact.JobTitle = ((object[])SourceContact.GetItemValue("DisplyJobTitle"))[0] as string;
            }
            DestinationContact.Birthday = ReadDates(SourceContact, "Birthday");
            List<String> categories = new List<String>();
            // All values of "Categories" are walked, not just the first. Null and empty entries
            // are dropped, so a contact without categories gets an empty list.
            foreach (string cat in ((object[])SourceContact.GetItemValue("Categories")))
            {
                if (!string.IsNullOrEmpty(cat))
                {
                    categories.Add(cat);
                }
            }
            DestinationContact.Categories = categories;


            // The fields below have no Graph mapping and are kept as text lines in the notes
            // block, each written only when its first value is a non-empty string.
            if (!string.IsNullOrEmpty(((object[])SourceContact.GetItemValue("Suffix"))[0] as string))
            {
                PropertySetInBody.AppendLine(" Suffix Name = " + ((object[])SourceContact.GetItemValue("Suffix"))[0]);
            }
            if (!string.IsNullOrEmpty(((object[])SourceContact.GetItemValue("FullName"))[0] as string))
            {
                PropertySetInBody.AppendLine(" FullName = " + ((object[])SourceContact.GetItemValue("FullName"))[0]);
            }
            if (!string.IsNullOrEmpty(((object[])SourceContact.GetItemValue("work2email"))[0] as string))
            {
                PropertySetInBody.AppendLine(" work2email = " + ((object[])SourceContact.GetItemValue("work2email"))[0]);
            }
            if (!string.IsNullOrEmpty(((object[])SourceContact.GetItemValue("email_5"))[0] as string))
            {
                PropertySetInBody.AppendLine(" email_5 = " + ((object[])SourceContact.GetItemValue("email_5"))[0]);
            }

            if (!string.IsNullOrEmpty(((object[])SourceContact.GetItemValue("SametimeLogin"))[0] as string))
            {
                PropertySetInBody.AppendLine(" SametimeLogin = " + ((object[])SourceContact.GetItemValue("SametimeLogin"))[0]);
            }
            if (!string.IsNullOrEmpty(((object[])SourceContact.GetItemValue("ListDescription"))[0] as string))
            {
                PropertySetInBody.AppendLine(" ListDescription = " + ((object[])SourceContact.GetItemValue("ListDescription"))[0]);
            }
            // The test reads "Anniversary" as a string, but the text written comes from ReadDates.
            // The line therefore shows the DateTime formatted for the current culture, not the raw
            // stored text.
            if (!string.IsNullOrEmpty(((object[])SourceContact.GetItemValue("Anniversary"))[0] as string))
            {
                PropertySetInBody.AppendLine(" Anniversary = " + ReadDates(SourceContact, "Anniversary"));
            }
        }

        #endregion Contacts




        #region EMAIL ITEM
        /// <summary>
        /// EmailMessage can only be constructed with an ExchangeService, so a new unconfigured
        /// service is used. This method only builds the message and calls no service operation.
        /// Recipients, the flag property and dates are set as extended properties whether or not
        /// MIME is present, and attachments are added in both cases.
        /// </summary>
        public override EmailItem Convert(EmailItem EmailItem, ConverterParam ConverterParam)
        {
            ExchangeService destinationService = new ExchangeService();
            EmailMessage DestinationEmail = new EmailMessage(destinationService);
            EmailItem ConvertedEmailItem = new EmailItem(ConverterParam.DestinationEmailID, DestinationEmail);
            Domino.NotesDocument SourceEmail = (Domino.NotesDocument)EmailItem.Item;

            ConvertedEmailItem.Path = EmailItem.Path;
            // Every converted message starts unflagged, whatever state the source had.
            DestinationEmail.Flag = new Flag { FlagStatus = ItemFlagStatus.NotFlagged };

            var ParentFolderDoc = GetFolder(EmailItem.ParentItemID, ConverterParam);
            // Messages go to the migrated parent folder when GetFolder finds one, and otherwise to
            // ROOT.
            ConvertedEmailItem.ParentItemID = ParentFolderDoc?.DestinationID == null ? "ROOT" : ParentFolderDoc.DestinationID;

            // Runs before the MIME content is set, so the From and recipient display properties
            // are present on every message, including those converted from raw MIME.
            GetEmailRecipients(DestinationEmail, (Domino.NotesDocument)EmailItem.Item);
            // The message flags property is set to the string "1", which the
            // ExtendedPropertyDefinition declares as an Integer.
            DestinationEmail.SetExtendedProperty(new ExtendedPropertyDefinition((int)MapiPropertyFlag.PR_MESSAGE_FLAGS, MapiPropertyType.Integer), "1");//PidTagMessageFlags

            // The raw source text, when there is one, is encoded as UTF-8 and becomes the message's
            // MIME content. Subject, body and headers are carried in it.
            DestinationEmail.MimeContent = string.IsNullOrEmpty(EmailItem.Raw) ? null : new Microsoft.Exchange.WebServices.Data.MimeContent()
            {
                Content = Encoding.UTF8.GetBytes(EmailItem.Raw)
            };

            //No MIME, try to map it manually.
            if (DestinationEmail.MimeContent == null)
            {
                // Subject and body are mapped by hand only for messages that have no raw MIME
                // text.
                GetEmailProperties(EmailItem, DestinationEmail);
            }
            // Attachments are added even when MIME content is set, so they are attached on top of
            // whatever the MIME text carries.
            EmailAttachment(DestinationEmail, EmailItem);
            DestinationEmail.IsRead = EmailItem.IsRead;
            GetEmailDate(DestinationEmail, SourceEmail);
            // Only the first "Importance" value is used. When it is missing or empty, the message
            // keeps the library's default importance.
            object[] Importance = (object[])SourceEmail.GetItemValue("Importance");
            if (Importance != null && Importance.Count() > 0 && !string.IsNullOrEmpty(Importance[0].ToString()))
            {
                string pri = Importance[0].ToString();
                if (!string.IsNullOrEmpty(pri))
                {
                    // Matching is case-insensitive, the codes 1, 2 and 3 stand for high, normal and
                    // low, and any other value is treated as Normal.
                    switch (pri.ToLower())
                    {
                        case "1":
                        case "high":
                            DestinationEmail.Importance = Microsoft.Exchange.WebServices.Data.Importance.High;
                            break;

                        case "2":
                        case "normal":
                            DestinationEmail.Importance = Microsoft.Exchange.WebServices.Data.Importance.Normal;
                            break;

                        case "3":
                        case "low":
                            DestinationEmail.Importance = Microsoft.Exchange.WebServices.Data.Importance.Low;
                            break;

                        default:
                            DestinationEmail.Importance = Microsoft.Exchange.WebServices.Data.Importance.Normal;
                            break;
                    }
                }
            }
            return ConvertedEmailItem;
        }

        /// <summary>
        /// Each attachment becomes a file attachment named by ItemName with FileData as its
        /// content, in list order. An empty list adds nothing.
        /// </summary>
        private void EmailAttachment(EmailMessage EmailMessage, EmailItem EmailItem)
        {
            foreach (DocumentItem DocumentItem in EmailItem.Attachments)
            {
                EmailMessage.Attachments.AddFileAttachment(DocumentItem.ItemName, DocumentItem.FileData);
            }
        }

        // Mapping email properties
        private void GetEmailProperties(EmailItem emailItem, EmailMessage destinationEmail)
        {
            Domino.NotesDocument notesEmail = (Domino.NotesDocument)emailItem.Item;
            // Called only when there is no MIME content. The subject and body come straight from
            // Notes items.
            destinationEmail.Subject = ReadAttribute(notesEmail, "Subject");
            string emailBody = ReadAttribute(notesEmail, "Body");
            // The body falls back to "$Body" when "Body" is null or empty. The string is assigned
            // directly to the message body property.
            destinationEmail.Body = string.IsNullOrEmpty(emailBody) ? ReadAttribute(notesEmail, "$Body") : emailBody;
        }

        // Mapping email recipients
        private void GetEmailRecipients(EmailMessage destinationEmail, Domino.NotesDocument notesDocument)
        {
            // The ?? chain moves to the next item only when the previous read returns null.
            // Whatever "From", "INetFrom" or "AltFrom" yields first is passed through
            // GetMappingResourceSMTP before being set as the sender address.
            string emailFrom = ReadAttribute(notesDocument, "From") ?? ReadAttribute(notesDocument, "INetFrom") ?? ReadAttribute(notesDocument, "AltFrom");
            destinationEmail.From = new Microsoft.Exchange.WebServices.Data.EmailAddress() { Address = GetMappingResourceSMTP(emailFrom) };
            // Recipient text is taken as-is from the first of four items that returns non-null.
            // Unlike From, it is not mapped or parsed into recipient objects.
            string strMailTo = ReadAttribute(notesDocument, "SendTo") ?? ReadAttribute(notesDocument, "AltSendTo") ?? ReadAttribute(notesDocument, "EnterSendTo") ?? ReadAttribute(notesDocument, "InetSendTo");
            if (!string.IsNullOrEmpty(strMailTo))
            {
                // The raw To text is stored only as a string property with tag 0x0E04, and only
                // when non-empty. The message's recipient collections are left empty.
                destinationEmail.SetExtendedProperty(new ExtendedPropertyDefinition(0x0E04, MapiPropertyType.String), strMailTo);
            }
            string strMailCc = ReadAttribute(notesDocument, "CopyTo") ?? ReadAttribute(notesDocument, "AltCopyTo") ?? ReadAttribute(notesDocument, "EnterCopyTo") ?? ReadAttribute(notesDocument, "InetCopyTo");
            if (!string.IsNullOrEmpty(strMailCc))
            {
                // Cc text is stored the same way under tag 0x0E03.
                destinationEmail.SetExtendedProperty(new ExtendedPropertyDefinition(0x0E03, MapiPropertyType.String), strMailCc);
            }
            string strMailBcc = ReadAttribute(notesDocument, "BlindCopyTo") ?? ReadAttribute(notesDocument, "AltBlindCopyTo") ?? ReadAttribute(notesDocument, "EnterBlindCopyTo") ?? ReadAttribute(notesDocument, "InetBlindCopyTo");
            if (!string.IsNullOrEmpty(strMailBcc))
            {
                // Bcc text is stored the same way under tag 0x0E02.
                destinationEmail.SetExtendedProperty(new ExtendedPropertyDefinition(0x0E02, MapiPropertyType.String), strMailBcc);
            }
        }
        // Mapping email date
        private void GetEmailDate(EmailMessage destinationEmail, Domino.NotesDocument notesDocument)
        {
            // If DeliveredDate is available we'll use it. If not, we'll use PostedDate.
            var deliveredDate = ReadDates(notesDocument, "DeliveredDate");
            // DateTime.MinValue from ReadDates is treated as no value, so the delivery time is
            // written only for a real date.
            if (deliveredDate != DateTime.MinValue)
            {
                // Dates are converted to UTC and written as invariant text ending in Z. For
                // example, 10:30 local time at UTC+2 becomes 08:30:00Z.
                destinationEmail.SetExtendedProperty(new ExtendedPropertyDefinition((int)MapiPropertyFlag.PR_MESSAGE_DELIVERY_TIME, MapiPropertyType.SystemTime), deliveredDate.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ssZ", CultureInfo.InvariantCulture));
            }

            var postedDate = ReadDates(notesDocument, "PostedDate");
            // The posted date is written with no MinValue check, so a document without
            // "PostedDate" gets whatever ReadDates returns, converted to UTC.
            destinationEmail.SetExtendedProperty(new ExtendedPropertyDefinition((int)MapiPropertyFlag.PR_CLIENT_SUBMIT_TIME, MapiPropertyType.SystemTime), postedDate.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ssZ", CultureInfo.InvariantCulture));
            // The document's Created and LastModified values go into tags 0x3007 and 0x3008 in the
            // same UTC text form. Both casts assume the values are DateTime.
            destinationEmail.SetExtendedProperty(new ExtendedPropertyDefinition(0x3007, MapiPropertyType.SystemTime), ((DateTime)notesDocument.Created).ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ssZ", CultureInfo.InvariantCulture));
            destinationEmail.SetExtendedProperty(new ExtendedPropertyDefinition(0x3008, MapiPropertyType.SystemTime), ((DateTime)notesDocument.LastModified).ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ssZ", CultureInfo.InvariantCulture));
        }
        #endregion EMAIL ITEM

        #region Event Item
        /// <summary>
        /// Steps run in a fixed order: basic properties first, then attachments on the wrapper,
        /// then start, end and recurrence on the event. Attachments go onto the CalendarItem
        /// wrapper, not the Graph Event.
        /// </summary>
        public override CalendarItem Convert(CalendarItem CalendarItem, ConverterParam ConverterParam)
        {
            Event DestinationEvent = new Event();
            Domino.NotesDocument SourceCalendarDocument = (Domino.NotesDocument)CalendarItem.Item;
            CalendarItem ConvertedCalendarItem = new CalendarItem(ConverterParam.DestinationEmailID, DestinationEvent);
            var ParentFolderDoc = GetFolder(CalendarItem.ParentItemID, ConverterParam);
            // The event goes to the migrated parent calendar when GetFolder finds one, and
            // otherwise to ROOT.
            ConvertedCalendarItem.ParentItemID = ParentFolderDoc?.DestinationID == null ? "ROOT" : ParentFolderDoc.DestinationID;
            ConvertedCalendarItem.Path = CalendarItem.Path;

            BasicProperties(DestinationEvent, CalendarItem, SourceCalendarDocument);
            //Set Attactment 
            Attachment(ConvertedCalendarItem, CalendarItem);
            //Set Recurrance and Datetime - looks Like Complicated
            RecurranceAndDatetime(DestinationEvent, CalendarItem, SourceCalendarDocument);
            return ConvertedCalendarItem;
        }

        /// <summary>
        /// Identify Source Standard Folder and Return Destination Standard Folder Name
        /// </summary>
        private string GetStandardFolderName(string FolderName)
        {
            string FolderDisplayName = null;
            switch (FolderName.ToLower())
            {
                case "inbox":
                    FolderDisplayName = "Inbox";
                    break;
                case "draft":
                    FolderDisplayName = "Drafts";
                    break;
                case "trash":
                    FolderDisplayName = "Trash";
                    break;
                case "spam ":
                case "spam":
                    FolderDisplayName = "Spam";
                    break;
                case "junkmail":
                    FolderDisplayName = "Junk Email";
                    break;
                case "sent":
                    FolderDisplayName = "Sent Items";
                    break;
                case "important":
                    FolderDisplayName = "Important";
                    break;
                case "starred":
                    FolderDisplayName = "Starred";
                    break;
                case "chat":
                    FolderDisplayName = "Chats";
                    break;
                case "notes":
                    FolderDisplayName = "_Notes";
                    break;
                default:
                    FolderDisplayName = FolderName;
                    break;
            }
            return FolderDisplayName;
        }

        private void RecurranceAndDatetime(Microsoft.Graph.Event destinationEvent, CalendarItem calendarItem, Domino.NotesDocument calendarDocument)
        {
            #region Varriables
            string strRepeatUnit = string.Empty;
            string patternType = string.Empty;
            string RepeatHow = string.Empty;
            #endregion Varriables

            // Created and LastModified are cast from the Notes document's objects to DateTime.
            destinationEvent.CreatedDateTime = (DateTime)calendarDocument.Created;
            destinationEvent.LastModifiedDateTime = (DateTime)calendarDocument.LastModified;
            // "OrgRepeat" is read only when "Repeats" comes back exactly as string.Empty. Only the
            // value "1" marks the entry as recurring.
            bool Repeats = (ReadAttribute(calendarDocument, "Repeats") != string.Empty ? ReadAttribute(calendarDocument, "Repeats")
                       : ReadAttribute(calendarDocument, "OrgRepeat")) == "1";
            DateTime startDateTimedatetime = ReadDates(calendarDocument, "STARTDATETIME");
            DateTime endDateTimeDatetime = ReadDates(calendarDocument, "EndDateTime");

            // The start and end are written as ISO 8601 text such as "2024-03-01T10:00:00". The
            // time zone is this machine's standard-time name, not the time zone stored with the
            // source document.
            destinationEvent.Start = new DateTimeTimeZone() { DateTime = startDateTimedatetime.ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture), TimeZone = TimeZone.CurrentTimeZone.StandardName };
            // Start and End are set before the recurrence check, so one-off entries get them too.
            destinationEvent.End = new DateTimeTimeZone() { DateTime = endDateTimeDatetime.ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture), TimeZone = TimeZone.CurrentTimeZone.StandardName };

            if (!Repeats)
            {
                // A non-recurring entry leaves Recurrence null.
                return;
            }
            destinationEvent.Recurrence = new PatternedRecurrence() { Pattern = new RecurrencePattern() };
            destinationEvent.Recurrence.Range = new RecurrenceRange();
            strRepeatUnit = ReadAttribute(calendarDocument, "RepeatUnit");
            RepeatHow = ReadAttribute(calendarDocument, "RepeatHow");
            // "F" (for a number of repeats) maps to a numbered range and "U" (until a date) to a
            // range with an end date. Every other value, including an empty one, produces a range
            // with no end.
            if (RepeatHow == "F")
            {
                destinationEvent.Recurrence.Range.Type = RecurrenceRangeType.Numbered;
            }
            else if (RepeatHow == "U")
            {
                destinationEvent.Recurrence.Range.Type = RecurrenceRangeType.EndDate;
                var repeatDates = ((object[])calendarDocument.GetItemValue("RepeatDates"));
                // The end date is taken from the last "RepeatDates" value, and only when there is
                // more than one value. A single date leaves EndDate unset.
                if (repeatDates != null && repeatDates.Last() != null && repeatDates.Length > 1)
                {
                    // The TryParse result is ignored. If parsing fails, dt stays DateTime.MinValue
                    // and the end date becomes year 1, month 1, day 1.
                    DateTime.TryParse(repeatDates.Last().ToString(), out DateTime dt);
                    destinationEvent.Recurrence.Range.EndDate = new Microsoft.Graph.Date(dt.Year, dt.Month, dt.Day);
                }
            }
            else
            {
                destinationEvent.Recurrence.Range.Type = RecurrenceRangeType.NoEnd;
            }
            // An empty first "RepeatInterval" value means an interval of 1. Otherwise the value is
            // converted to an integer, so "2" means every second day, week, month or year.
            destinationEvent.Recurrence.Pattern.Interval = ((object[])calendarDocument.GetItemValue("RepeatInterval"))[0].ToString() == "" ? 1 : System.Convert.ToInt32(((object[])calendarDocument.GetItemValue("RepeatInterval"))[0]);
            var RepeatDateTime = ReadDates(calendarDocument, "RepeatInstanceDates");
            // The range start comes from "RepeatInstanceDates". When that is MinValue, it falls
            // back to "CalendarDateTime".
            RepeatDateTime = (RepeatDateTime == DateTime.MinValue ? ReadDates(calendarDocument, "CalendarDateTime") : RepeatDateTime);
            destinationEvent.Recurrence.Range.StartDate = new Microsoft.Graph.Date(RepeatDateTime.Year, RepeatDateTime.Month, RepeatDateTime.Day);
            // NumberOfOccurrences is set for every range type. An empty "RepeatFor" gives 0, and
            // "5" gives 5.
            destinationEvent.Recurrence.Range.NumberOfOccurrences = ((object[])calendarDocument.GetItemValue("RepeatFor"))[0].ToString() == "" ? 0 : System.Convert.ToInt32(((object[])calendarDocument.GetItemValue("RepeatFor"))[0]);

            // Only the listed unit codes set a pattern type. "Y" and "YD" both map to
            // AbsoluteYearly, and any other code leaves Pattern.Type unset.
            switch (strRepeatUnit)
            {
                case "D":
                    destinationEvent.Recurrence.Pattern.Type = RecurrencePatternType.Daily;
                    break;

                case "W":
                    destinationEvent.Recurrence.Pattern.Type = RecurrencePatternType.Weekly;
                    break;

                case "YP":
                    destinationEvent.Recurrence.Pattern.Type = RecurrencePatternType.RelativeYearly;
                    break;

                case "YD":
                case "Y":
                    destinationEvent.Recurrence.Pattern.Type = RecurrencePatternType.AbsoluteYearly;
                    break;

                case "MD":
                    destinationEvent.Recurrence.Pattern.Type = RecurrencePatternType.AbsoluteMonthly;
                    break;

                case "MP":
                    destinationEvent.Recurrence.Pattern.Type = RecurrencePatternType.RelativeMonthly;
                    break;
            }
        }

        /// <summary>
        /// Acts only on ranges of type EndDate. It needs Recurrence, Range.StartDate, Interval and
        /// NumberOfOccurrences to be set already, since their values are read directly.
        /// </summary>
        private void RecurranceDaily(Microsoft.Graph.Event destinationEvent, Domino.NotesDocument calendarDocument, List<DateTime> RepeatDatetimes)
        {
            string forUnit = string.Empty;
            forUnit = ReadAttribute(calendarDocument, "RepeatForUnit");
            if (destinationEvent.Recurrence.Range.Type == RecurrenceRangeType.EndDate)
            {
                DateTime endDateTime = new DateTime(destinationEvent.Recurrence.Range.StartDate.Year,
                                                    destinationEvent.Recurrence.Range.StartDate.Month,
                                                    destinationEvent.Recurrence.Range.StartDate.Day);
                // Units other than "D", "W", "M" and "Y" leave the end date equal to the range
                // start date.
                switch (forUnit)
                {
                    case "D":
                        // The "D" case changes only the occurrence count, taking the number of
                        // repeat dates when the list has any. The end date stays at the start
                        // date.
                        destinationEvent.Recurrence.Range.NumberOfOccurrences = (RepeatDatetimes != null && RepeatDatetimes.Count > 0 ? RepeatDatetimes.Count : destinationEvent.Recurrence.Range.NumberOfOccurrences);
                        break;

                    case "W":
                        // End = start + occurrences weeks − interval days. For example, 3
                        // occurrences with interval 1 give start + 21 − 1 = start + 20 days.
                        endDateTime = endDateTime.AddDays(destinationEvent.Recurrence.Range.NumberOfOccurrences.Value * 7);
                        endDateTime = endDateTime.AddDays(destinationEvent.Recurrence.Pattern.Interval.Value * -1);
                        break;

                    case "M":
                        // End = start + occurrences months − interval days. For example, 2
                        // occurrences with interval 1 end one day short of two months after the
                        // start.
                        endDateTime = endDateTime.AddMonths(destinationEvent.Recurrence.Range.NumberOfOccurrences.Value);
                        endDateTime = endDateTime.AddDays(destinationEvent.Recurrence.Pattern.Interval.Value * -1);
                        break;

                    case "Y":
                        // End = start + occurrences years − interval days, using the same rule as
                        // the month case.
                        endDateTime = endDateTime.AddYears(destinationEvent.Recurrence.Range.NumberOfOccurrences.Value);
                        endDateTime = endDateTime.AddDays(destinationEvent.Recurrence.Pattern.Interval.Value * -1);
                        break;
                }
                destinationEvent.Recurrence.Range.EndDate = new Microsoft.Graph.Date(endDateTime.Year, endDateTime.Month, endDateTime.Day);
            }
        }

        /// <summary>
        /// Acts only on ranges of type EndDate. A non-empty RepeatDatetimes list decides the end
        /// date, taking its last entry.
        /// </summary>
        private void RecurranceWeekly(Microsoft.Graph.Event destinationEvent, Domino.NotesDocument calendarDocument, List<DateTime> RepeatDatetimes)
        {
            string forUnit = string.Empty;
            int monthYearValue = 0;
            forUnit = ReadAttribute(calendarDocument, "RepeatForUnit");
            if (destinationEvent.Recurrence.Range.Type == RecurrenceRangeType.EndDate)
            {
                DateTime endDateTime = new DateTime(destinationEvent.Recurrence.Range.StartDate.Year,
                                                    destinationEvent.Recurrence.Range.StartDate.Month,
                                                    destinationEvent.Recurrence.Range.StartDate.Day);
                switch (forUnit)
                {
                    case "M":
                        // monthYearValue is 0 at this point, so the "M" and "Y" cases leave the
                        // date at the range start.
                        endDateTime = endDateTime.AddMonths(monthYearValue);
                        break;

                    case "Y":
                        endDateTime = endDateTime.AddYears(monthYearValue);
                        break;
                }
                // A null or empty list keeps the date computed above. Otherwise the last listed
                // date wins, whatever the unit.
                endDateTime = (RepeatDatetimes != null ? (RepeatDatetimes.Count > 0 ? RepeatDatetimes.Last() : endDateTime) : endDateTime);
                destinationEvent.Recurrence.Range.EndDate = new Microsoft.Graph.Date(endDateTime.Year, endDateTime.Month, endDateTime.Day);
            }
        }

        private void RecurranceMonthly(Microsoft.Graph.Event destinationEvent, Domino.NotesDocument calendarDocument, RecurrencePatternType patternType, List<DateTime> RepeatDatetimes)
        {
            calendarDocument.GetItemValue("RepeatAdjust");
            // For EndDate ranges, the end is the last entry of RepeatDatetimes, so the list must
            // be non-null and non-empty.
            if (destinationEvent.Recurrence.Range.Type == RecurrenceRangeType.EndDate)
            {
                DateTime endDateTime = RepeatDatetimes.Last();
                destinationEvent.Recurrence.Range.EndDate = new Microsoft.Graph.Date(endDateTime.Year, endDateTime.Month, endDateTime.Day);
            }
        }

        private void RecurranceYearly(Microsoft.Graph.Event destinationEvent, Domino.NotesDocument calendarDocument, RecurrencePatternType patternType, List<DateTime> RepeatDatetimes)
        {
        }

        /// <summary>
        /// The wrapper's attachment list is replaced, not extended. Each source attachment becomes
        /// a Graph FileAttachment with the same name and bytes, wrapped in a DocumentItem created
        /// with a null first argument.
        /// </summary>
        private void Attachment(CalendarItem DestinationCalendarItem, CalendarItem calendarItem)
        {
            DestinationCalendarItem.HasAttachments = calendarItem.HasAttachments;
            DestinationCalendarItem.Attachments = new List<DocumentItem>();
            foreach (DocumentItem sourceAttachmentItem in calendarItem.Attachments)
            {
                Microsoft.Graph.FileAttachment file = new Microsoft.Graph.FileAttachment()
                {
                    Name = sourceAttachmentItem.ItemName,
                    ContentBytes = sourceAttachmentItem.FileData
                };
                DocumentItem destinationAttachmentItem = new DocumentItem(null, file);
                DestinationCalendarItem.Attachments.Add(destinationAttachmentItem);
            }
        }

        /// <summary>
        /// The subject comes from the source item's ItemName rather than a document item.
        /// Sensitivity, importance and ShowAs come from flag items, and attendees and the alarm are
        /// filled in last.
        /// </summary>
        private void BasicProperties(Microsoft.Graph.Event DestinationEvent, CalendarItem CalendarItem, Domino.NotesDocument CalendarDocument)
        {
            string publicAccessValue = string.Empty;
            DestinationEvent.Subject = CalendarItem.ItemName;
            DestinationEvent.Body = new ItemBody() { Content = ReadAttribute(CalendarDocument, "Body") };
            DestinationEvent.Location = new Location { DisplayName = ReadAttribute(CalendarDocument, "Location") };
            // The "Chair" value goes through GetMappingResourceSMTP and then
            // GetMappingResourceEmail. The organizer address is null when neither a user nor a
            // group mapping exists.
            DestinationEvent.Organizer = new Recipient() { EmailAddress = new Microsoft.Graph.EmailAddress() { Address = GetMappingResourceEmail(GetMappingResourceSMTP(ReadAttribute(CalendarDocument, "Chair"))) } };
            if (ReadAttribute(CalendarDocument, "OrgConfidential") == "1")
            {
                // This Private setting can be overwritten by the "$PublicAccess" switch below.
                DestinationEvent.Sensitivity = Microsoft.Graph.Sensitivity.Private;
            }
            publicAccessValue = ReadAttribute(CalendarDocument, "$PublicAccess");
            // Only "$BusyPriority" equal to "1" shows the time as busy. Every other value,
            // including an empty one, shows it as free.
            DestinationEvent.ShowAs = ReadAttribute(CalendarDocument, "$BusyPriority") == "1" ? FreeBusyStatus.Busy : FreeBusyStatus.Free;
            // "$PublicAccess" values "1", "2" and "3" map to Personal, Private and Confidential.
            // Any other value keeps the Private of a confidential entry, else gives Normal.
            switch (publicAccessValue)
            {
                case "1":
                    DestinationEvent.Sensitivity = Microsoft.Graph.Sensitivity.Personal;
                    break;

                case "2":
                    DestinationEvent.Sensitivity = Microsoft.Graph.Sensitivity.Private;
                    break;

                case "3":
                    DestinationEvent.Sensitivity = Microsoft.Graph.Sensitivity.Confidential;
                    break;

                default:
                    DestinationEvent.Sensitivity = DestinationEvent.Sensitivity ?? Microsoft.Graph.Sensitivity.Normal;
                    break;
            }
            string notice = ReadAttribute(CalendarDocument, "NOTICETYPE");
            // Only a notice type of "c" or "C" marks the event cancelled. Otherwise IsCancelled is
            // left unset.
            if (notice != null && notice.ToLower() == "c")
            {
                DestinationEvent.IsCancelled = true;
            }
            // The same "OrgConfidential" flag that sets Private sensitivity also raises importance
            // to High.
            DestinationEvent.Importance = ReadAttribute(CalendarDocument, "OrgConfidential") == "1" ? Microsoft.Graph.Importance.High : Microsoft.Graph.Importance.Normal;
            // Only an "AppointmentType" of "2" makes the event all-day.
            DestinationEvent.IsAllDay = ReadAttribute(CalendarDocument, "AppointmentType") == "2";

            List<String> categories = new List<String>();
            // Null and empty category values are skipped, so an entry with no categories gets an
            // empty list.
            foreach (string cat in ((object[])CalendarDocument.GetItemValue("Categories")))
            {
                if (!string.IsNullOrEmpty(cat))
                {
                    categories.Add(cat);
                }
            }
            DestinationEvent.Categories = categories;

            AddAttendees(DestinationEvent, CalendarItem, CalendarDocument);
            Alarm(DestinationEvent, CalendarItem, CalendarDocument);
        }

        private void Alarm(Microsoft.Graph.Event destinationEvent, CalendarItem calendarItem, Domino.NotesDocument calendarDocument)
        {
            string alarm = string.Empty;
            int alarmOffset = 0;           
            {
                // "Alarms" is preferred. "$Alarm" is read only when "Alarms" gave nothing, and
                // only the value 1 turns the reminder on.
                if (((object[])calendarDocument.GetItemValue("Alarms"))[0] != null && ((object[])calendarDocument.GetItemValue("Alarms"))[0].ToString() != string.Empty)
                    alarm = ((object[])calendarDocument.GetItemValue("Alarms"))[0].ToString();
            }
            {
                if (string.IsNullOrEmpty(alarm) && ((object[])calendarDocument.GetItemValue("$Alarm"))[0] != null && ((object[])calendarDocument.GetItemValue("$Alarm"))[0].ToString() != string.Empty)
                    alarm = ((object[])calendarDocument.GetItemValue("$Alarm"))[0].ToString();
            }            
            destinationEvent.IsReminderOn = (alarm == "1");
            // A DBNull "$AlarmOffset" leaves the offset at 0. Otherwise the trimmed text is
            // converted to an integer.
            if (!((object[])calendarDocument.GetItemValue("$AlarmOffset"))[0].Equals(System.DBNull.Value))
            {
                string strOffset = ((object[])calendarDocument.GetItemValue("$AlarmOffset"))[0].ToString();
                if (!string.IsNullOrEmpty(strOffset))
                {
                    strOffset = strOffset.Trim();
                    alarmOffset = System.Convert.ToInt32(strOffset);
                }
            }
            // The sign is dropped, so an offset of "-15" gives a reminder 15 minutes before the
            // start. No offset gives 0 minutes.
            destinationEvent.ReminderMinutesBeforeStart = Math.Abs(alarmOffset);
        }

        private void AddAttendees(Microsoft.Graph.Event DestinationEvent, CalendarItem calendarItem, Domino.NotesDocument calendarDocument)
        {
            List<Microsoft.Graph.Attendee> destinationAttendeeslist = new List<Microsoft.Graph.Attendee>();
            // The "From" value is added first as a required attendee, ahead of any listed names, so
            // a list holding only it has no required names yet.
            AddAttendee(ref destinationAttendeeslist, ReadAttribute(calendarDocument, "From"), AttendeeType.Required);
            foreach (string attendee in ((object[])calendarDocument.GetItemValue("AltRequiredNames")))
            {
                if (!string.IsNullOrEmpty(attendee))
                {
                    AddAttendee(ref destinationAttendeeslist, attendee, AttendeeType.Required);
                }
            }
            // A count of 1 means only the "From" entry is present, so "RequiredAttendees" is read
            // only when "AltRequiredNames" added nobody.
            if (destinationAttendeeslist.Count == 1)
            {
                foreach (string attendee in ((object[])calendarDocument.GetItemValue("RequiredAttendees")))
                {
                    if (!string.IsNullOrEmpty(attendee))
                    {
                        AddAttendee(ref destinationAttendeeslist, attendee, AttendeeType.Required);
                    }
                }
            }
            // "SendTo" is the last fallback for required attendees, used only when both earlier
            // sources added nobody.
            if (destinationAttendeeslist.Count == 1)
            {
                foreach (string attendee in ((object[])calendarDocument.GetItemValue("SendTo")))
                {
                    if (!string.IsNullOrEmpty(attendee))
                    {
                        AddAttendee(ref destinationAttendeeslist, attendee, AttendeeType.Required);
                    }
                }
            }
            foreach (string attendee in ((object[])calendarDocument.GetItemValue("AltOptionalNames")))
            {
                if (!string.IsNullOrEmpty(attendee))
                {
                    AddAttendee(ref destinationAttendeeslist, attendee, AttendeeType.Optional);
                }
            }
            // "OptionalAttendees" is read only when "AltOptionalNames" produced no optional
            // attendee.
            if (destinationAttendeeslist.Where(attendeeEntry => attendeeEntry.Type == AttendeeType.Optional).Count() == 0)
            {
                foreach (string attendee in ((object[])calendarDocument.GetItemValue("OptionalAttendees")))
                {
                    if (!string.IsNullOrEmpty(attendee))
                    {
                        AddAttendee(ref destinationAttendeeslist, attendee, AttendeeType.Optional);
                    }
                }
            }
            foreach (string attendee in ((object[])calendarDocument.GetItemValue("AltFYINames")))
            {
                if (!string.IsNullOrEmpty(attendee))
                {
                    AddAttendee(ref destinationAttendeeslist, attendee, AttendeeType.Resource);
                }
            }
            // FYI names become Resource attendees. "FYIAttendees" is read only when "AltFYINames"
            // produced none.
            if (destinationAttendeeslist.Where(attendeeEntry => attendeeEntry.Type == AttendeeType.Resource).Count() == 0)
            {
                foreach (string attendee in ((object[])calendarDocument.GetItemValue("FYIAttendees")))
                {
                    if (!string.IsNullOrEmpty(attendee))
                    {
                        AddAttendee(ref destinationAttendeeslist, attendee, AttendeeType.Resource);
                    }
                }
            }
            DestinationEvent.Attendees = destinationAttendeeslist;
        }

        private void AddAttendee(ref List<Microsoft.Graph.Attendee> DestinationAttendeeslist, string attendee, AttendeeType attendeeType)
        {
            Microsoft.Graph.Attendee AttendeeEntry = new Microsoft.Graph.Attendee();
            // The address is first mapped through GetMappingResourceSMTP, then through the user
            // and group mappings. It ends up null when no user or group matches.
            attendee = GetMappingResourceSMTP(attendee);
            AttendeeEntry.EmailAddress = new Microsoft.Graph.EmailAddress
            {
                Address = GetMappingResourceEmail(attendee)
            };
            AttendeeEntry.Type = attendeeType;
            DestinationAttendeeslist.Add(AttendeeEntry);
        }

        /// <summary>
        /// Looks up a user mapping first and a group mapping second. A user match hides any group
        /// with the same source. The result is null when neither matches, or when the matching
        /// entry's destination id is null.
        /// </summary>
        public string GetMappingResourceEmail(string Source)
        {
            string mappingResourceEmail = null;
            mappingResourceEmail = GetUser(Source)?.DestinationEmailID;
            mappingResourceEmail = mappingResourceEmail ?? GetGroup(Source)?.DestinationGroupID;
            return mappingResourceEmail;
        }

        #endregion Event Item
    }
}
