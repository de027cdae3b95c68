/*
 * Carries the inputs every converter call needs: destination account, category and migration
 * settings fixed at construction, plus a settable folder mapping that ImapToGoogle reads to pick
 * each message's label.
 */
using PrinoVex.Web.DataProvider.Model;
using PrinoVex.Web.DataProvider.Model.User;
using System.Collections.Generic;

namespace PrinoVex.Web.MigrationHandler.Converter
{
    public class ConverterParam
    {
        public readonly string DestinationEmailID;
        public readonly CategoryType CategoryType;

        /// <summary>
        /// Settable after construction so the folder mapping can be supplied later; email
        /// conversion reads it.
        /// </summary>
        public List<Folder> Folders { get; set; }
        public ModuleMigrationSettings MigrationSettings { get; private set; }

        public ConverterParam(string DestinationEmailID, CategoryType CategoryType, ModuleMigrationSettings MigrationSettings)
        {
            this.DestinationEmailID = DestinationEmailID;
            this.CategoryType = CategoryType;
            this.MigrationSettings = MigrationSettings;
        }

    }
}
