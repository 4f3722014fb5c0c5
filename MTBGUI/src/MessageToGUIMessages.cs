/*
 * Turns a status or error ident into a message text plus a title, with two title properties that
 * serve as fallbacks. MessageByIdent checks the ident against a fixed chain of names in order and
 * returns at the first match. Some branches also overwrite the out title. Several returned texts
 * still contain a {0} placeholder that the caller must fill, while the generic fallback at the end
 * is formatted here.
 */
using System;
using Ash_Lang2.Interop;

namespace MTBGUI
{
    /// <summary>
    /// Maps idents to localized texts through Lang._, each with a key and an English default.
    /// </summary>
    public static class MessageToGUIMessages
    {
        #region Translations
        /// <summary>
        /// Evaluated on every get. It is the title for non-error messages and the one
        /// AccessPermissionDenied forces.
        /// </summary>
        public static string MessageTitleInformation
        {
            get { return Lang._("MP3CF.MainWindow.ProcessWorkerMessageTitleInformation", "Information"); }
        }
        /// <summary>
        /// Used as the starting title when isError is true. Branches that assign their own title
        /// override it.
        /// </summary>
        public static string MessageTitleError
        {
            get { return Lang._("MP3CF.MainWindow.ProcessWorkerMessageTitleError", "Error"); }
        }

        /// <summary>
        /// Matching ignores case. The title defaults by isError, and several idents replace it
        /// regardless. A null or unknown ident falls through to the generic message.
        /// </summary>
        public static string MessageByIdent(string ident, out string title, bool isError)
        {
            // Assigned before any branch, so the out parameter is set on every path, including
            // branches that never touch it and the generic fallback.
            title = isError ? MessageTitleError : MessageTitleInformation;

            // InvariantCultureIgnoreCase lets "keynotfound" or "KEYNOTFOUND" match this branch as
            // well.
            if (string.Equals(ident, "KeyNotFound", StringComparison.InvariantCultureIgnoreCase))
            {
                // The first five branches change only the text, so the title stays whatever
                // isError picked.
                return Lang._("MP3CF.MainWindow.ErrByIdent.KeyNotFound", "The used key seems to be invalid or not registered. Please contact the sales support!");
            }
            else if (string.Equals(ident, "TooManyDevicesPerKey", StringComparison.InvariantCultureIgnoreCase))
            {
                return Lang._("MP3CF.MainWindow.ErrByIdent.TooManyDevicesPerKey", "Your license key is  being used on more than one PC. Please purchase additional license keys or contact our support team for details.");
            }
            else if (string.Equals(ident, "NotAbleToGetCustomer", StringComparison.InvariantCultureIgnoreCase))
            {
                return Lang._("MP3CF.MainWindow.ErrByIdent.NotAbleToGetCustomer", "Not able to identify Key/Customer - internal error. Please call support!");
            }
            else if (string.Equals(ident, "ServerDemandsClientUpdate", StringComparison.InvariantCultureIgnoreCase))
            {
                // Contains {0}, so the caller must string.Format it with the required version.
                return Lang._("MP3CF.MainWindow.ErrByIdent.ServerDemandsClientUpdate", "Please install the current update (at least version: {0}) to access the server!");
            }
            else if (string.Equals(ident, "TimeIsNotCorrect", StringComparison.InvariantCultureIgnoreCase))
            {
                // Expects a TimeSpan, so 1 day 2 h 5 min formats as "01 days 02 hours 05 minutes".
                return Lang._("MP3CF.MainWindow.ErrByIdent.TimeIsNotCorrect", "The time on this computer seems to be incorrect, please correct it!\r\n(Difference to server: {0:dd} days {0:hh} hours {0:mm} minutes.)");
            }
            else if (string.Equals(ident, "CreditsExpired", StringComparison.InvariantCultureIgnoreCase))
            {
                // Here the title is replaced whatever isError was. For example, CreditsExpired
                // with isError false still gets this expiry title rather than Information.
                title = Lang._("MP3CF.MainWindow.CreditsExpiredTitle", "Your 1-year license has expired!");
                // The default is joined with + across lines. All parts are string literals, so it
                // forms a single constant default text.
                return Lang._("MP3CF.MainWindow.ErrByIdent.CreditsExpiredMessage", "We hope you enjoyed Pelmerel MP3 Cover Finder!\r\n\r\nIf "
                    + "you would like to continue using Pelmerel MP3 Cover Finder for another year, click \"Renew license\" to extend your license for another year.\r\n\r\nDo you have questions, suggestions or "
                    + "requests for Pelmerel MP3 Cover Finder? No problem, we are always happy to help! Select \"Contact team\" to contact our support team.");
            }
            else if (string.Equals(ident, "ServerNotAvailable", StringComparison.InvariantCultureIgnoreCase))
            {
                // ServerNotAvailable gets its own title key and a separate message key, as do the
                // branches that follow it.
                title = Lang._("MP3CF.MainWindow.ErrByIdent.ServerNotAvailableTitle", "Server unavailable");
                // {0} is left for the caller to fill with detail.
                return Lang._("MP3CF.MainWindow.ErrByIdent.ServerNotAvailableMessage", "The server is not available, please check your internet connection or your firewall!\r\n{0}");
            }
            else if (string.Equals(ident, "LicenseExpiresSoon", StringComparison.InvariantCultureIgnoreCase))
            {
                // Uses the same layout as CreditsExpired: a title key outside ErrByIdent, then a
                // message key under it.
                title = Lang._("MP3CF.MainWindow.ErrByIdent.LicenseExpiresSoonTitle", "Your 1-year license will expire soon!");
                return Lang._("MP3CF.MainWindow.ErrByIdent.LicenseExpiresSoonMessage", "We hope you enjoy Pelmerel MP3 Cover Finder!\r\n\r\nIf "
                    + "you would like to continue using Pelmerel MP3 Cover Finder for another year, please click \"Renew license\".\r\n\r\nDo you have questions, suggestions or wishes for "
                    + "Pelmerel MP3 Cover Finder? No problem, we are always happy to help! Select \"Contact team\" to contact our support team.");
            }
            else if (string.Equals(ident, "KeyNew", StringComparison.InvariantCultureIgnoreCase))
            {
                // KeyNew and KeyRenewed share the same default title text but each has its own
                // title key.
                title = Lang._("MP3CF.MainWindow.KeyNewTitle", "Thank you!");
                // {0} takes the date until which the account is valid.
                return Lang._("MP3CF.MainWindow.ErrByIdent.KeyNewMessage", "Thank you for your trust! Your account has been set up and you can use Pelmerel MP3 Cover Finder now until {0}.");
            }
            else if (string.Equals(ident, "KeyRenewed", StringComparison.InvariantCultureIgnoreCase))
            {
                title = Lang._("MP3CF.MainWindow.KeyRenewedTitle", "Thank you!");
                // {0} is left unformatted here, as for KeyNew, so the caller supplies the date.
                return Lang._("MP3CF.MainWindow.ErrByIdent.KeyRenewedMessage", "Thank you for your trust! Your account has been upgraded and you can use Pelmerel MP3 Cover Finder until {0}.");
            }
            else if (string.Equals(ident, "NotEnoughFreeHDSpace", StringComparison.InvariantCultureIgnoreCase))
            {
                // The returned text has no placeholder, so it needs no formatting by the caller.
                title = Lang._("MP3CF.MainWindow.NotEnoughFreeHDSpaceTitle", "Not enough space");
                return Lang._("MP3CF.MainWindow.ErrByIdent.NotEnoughFreeHDSpaceMessage", "There is not enough free space left on your system partition. Pelmerel MP3 Cover Finder needs at least 1 GB free space for it's cache. Please cleanup your harddisk and try again.");
            }
            else if (string.Equals(ident, "AccessPermissionDenied", StringComparison.InvariantCultureIgnoreCase))
            {
                // Uses the information title even when isError is true.
                title = MessageTitleInformation;
                // {0} takes the list of files that could not be added.
                return Lang._("MP3CF.MainWindow.ErrByIdent.AccessPermissionDenied", "File access was denied. Please make sure that you have sufficient file access rights and that the file is not write-protected or currently in use.\r\n\r\nThe following files cannot be added:\r\n\r\n{0}");
            }
            else if (string.Equals(ident, "TrialUserDidNotStartAJob", StringComparison.InvariantCultureIgnoreCase))
            {
                // Last named case. Any ident not matched by now, including null, continues to the
                // generic return after this chain.
                title = Lang._("MP3CF.MainWindow.TrialUserDidNotStartAJobTitle", "Please help!");
                return Lang._("MP3CF.MainWindow.ErrByIdent.TrialUserDidNotStartAJobMessage", "You have not downloaded any covers yet.\r\nDid you experience any issues while using the program?\r\nPlease let us know and help us improve our software.");
            }
            // The text embeds the ident itself, for example "Message: Foo".
            return string.Format(Lang._("MP3CF.MainWindow.ErrByIdent.GenericMessage", "Message: {0}"), ident);
        }
        #endregion Translations
    }
}
