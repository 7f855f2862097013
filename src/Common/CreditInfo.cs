/*
 * Returns the last four characters of a card value. A four-digit number passes through unchanged.
 * Anything else is decrypted with a fixed key and cut to its last four characters, or returned
 * whole if it is shorter.
 */
using ZENMETOR.Util;

namespace POPsAPI.Common
{
    public static class CreditInfo
    {
        /// <summary>
        /// 뒤에서 4자리를 리턴하나 숫자가 아닌 card_alias를 리턴할 수 있음.
        /// </summary>
        public static string creditlast4digit(string value)
        {
            int result;
            if(value.Length == 4 && int.TryParse(value , out result))
            {
                return value;
          
            }
            string cardNo = "";
            cardNo = EncryptDecrypt.DecryptString(value, "CARD_KEY_PLACEHOLDER");
            if (cardNo.Length > 4)
            {
                return cardNo.Substring(cardNo.Length - 4, 4);
            }
            else
            {
                return cardNo;
            }
        }
    }
}
