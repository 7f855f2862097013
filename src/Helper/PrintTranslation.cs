/*
 * Translates words for printing through the LANGUAGE table, whose column names are the language
 * values stored on the current POS row. Both language properties query the database on every
 * access, so each method below runs several selects.
 */
using POPsAPI.Repositories;
using System;

namespace POPsAPI.Helper
{
    public class PrintTranslation
    {
        /// <summary>
        /// The returned value is used as a column name in the LANGUAGE queries below.
        /// </summary>
        public static string CurrentPOSLanguage =>
            ZENMETOR.Util.clsDBProcess.DBSelect($"SELECT LANGUAGE FROM POS where POS_ID='{ZENMETOR.Util.clsUtil.getposid()}'", true);

        public static string Current2ndPOSLanguage =>
        ZENMETOR.Util.clsDBProcess.DBSelect($"SELECT SECOUNDLANGUAGE FROM POS where POS_ID='{ZENMETOR.Util.clsUtil.getposid()}'", true);

        /// <summary>
        /// True only when a second language is set and differs from the primary one.
        /// </summary>
        public static bool CanPrintInSecondLanguage
        {
            get
            {
                if (Current2ndPOSLanguage != "" && Current2ndPOSLanguage != CurrentPOSLanguage)
                    return true;
                return false;
            }
        }

        /// <summary>
        /// Finds the row where the word is in the primary column, or in either column when a second
        /// language is set, and returns its primary-language text. An empty result returns the word
        /// unchanged.
        /// </summary>
        public static string GetWordByPrimaryLanguage(string word)
        {
            string escapedWord = word?.Replace("'", "''");
            string primaryLanguage = CurrentPOSLanguage;
            string secondLanguage = Current2ndPOSLanguage;
            string condition = string.IsNullOrEmpty(secondLanguage)
                ? string.Format("{0} = N'{1}'", primaryLanguage, escapedWord)
                : string.Format("({0} = N'{1}' OR {2} = N'{1}')", primaryLanguage, escapedWord, secondLanguage);
            string translatedWord = ZENMETOR.Util.clsDBProcess.DBSelect(string.Format("select {0} From LANGUAGE where {1}", primaryLanguage, condition), true);

            if (translatedWord != "")
                return translatedWord;
            return word;
        }

        /// <summary>
        /// With a second language set, rows flagged PrintRcp=1 are preferred. If any of them match,
        /// their second-language text is returned, otherwise the text from any matching row.
        /// Without a second language, the primary lookup is used.
        /// </summary>
        public static string GetWordBySecondaryLanguage(string word)
        {
            string escapedWord = word?.Replace("'", "''");
            if (!string.IsNullOrEmpty(Current2ndPOSLanguage))
            {
                if (ZENMETOR.Util.clsUtil.str2int32(ZENMETOR.Util.clsDBProcess.DBSelect($"select COUNT(*) From LANGUAGE where ({Current2ndPOSLanguage} = N'{escapedWord}' OR {CurrentPOSLanguage} = N'{escapedWord}')  AND PrintRcp=1", true)) > 0)
                {
                    return ZENMETOR.Util.clsDBProcess.DBSelect($"select {Current2ndPOSLanguage} From LANGUAGE where ({Current2ndPOSLanguage} = N'{escapedWord}' OR {CurrentPOSLanguage} = N'{escapedWord}') AND PrintRcp=1", true);
                }
                else
                    return ZENMETOR.Util.clsDBProcess.DBSelect($"select {Current2ndPOSLanguage} From LANGUAGE where ({Current2ndPOSLanguage} = N'{escapedWord}' OR {CurrentPOSLanguage} = N'{escapedWord}')", true);
            }
            return GetWordByPrimaryLanguage(word);
        }
    }
}
