/*
 * Lists the 'CB' entries of BAS_D, except code 100 and hidden ones, that have no CASHIER_BANK row
 * with CLOSE_TYPE '0'.
 */
using ZENMETOR.Util;
using POPsAPI.Exceptions;
using POPsAPI.Helper;
using System.Data;

namespace POPsAPI.Repositories
{
    public class MainRepository : BaseRepository
    {
        public static DataTable GetAvailableCashBox()
        {
            DataTable dt = new DataTable();

            // The LEFT JOIN with C.CASHBOX IS NULL keeps only unmatched boxes. BASH_CODE 'CB' with
            // BASD_CODE 101 forms 'CB101', and a CASHIER_BANK row with CASHBOX 'CB101' and
            // CLOSE_TYPE '0' drops it.
            clsDBProcess.DBSelect("SELECT BASH_CODE, BASD_CODE, NAME " +
                                         " FROM   BAS_D D" +
                                         " LEFT JOIN CASHIER_BANK C" +
                                         " ON D.BASH_CODE + CAST(D.BASD_CODE AS VARCHAR) = C.CASHBOX " +
                                         " AND    CLOSE_TYPE = '0' " +
                                         " WHERE  D.BASH_CODE = 'CB'" +
                                         " AND BASD_CODE <> '100' " +
                                         " AND D.HIDE <> '1' " +
                                         " AND C.CASHBOX IS NULL ", dt, true, true);

            return dt;
        }
    }
}
