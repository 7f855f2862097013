/*
 * Groups kitchen order rows by their first field, the printer key, into the caller's _retsl list.
 * When port checking is switched on, it moves each group to a connected printer port. It then
 * sends each group whose driver check passes to label printing or direct kitchen printing. The
 * grouping and moving change the caller's _retsl, _basport, _basname and _basmodel lists, which
 * the print methods then read. The returned list is always empty, so the work shows only in those
 * shared lists and at the printers.
 */
using System;
using System.Collections;
using System.Data;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Text;
using System.IO.Ports;
using System.Linq;
using System.Management;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Timers;
using ZENMETOR.Util;
using POPs;
using PrintXP.POSPrinter;
using WinForms = System.Windows.Forms;
using Point = System.Drawing.Point;
using Rectangle = System.Drawing.Rectangle;
using Font = System.Drawing.Font;
using Models;
using Models.KitchenMemo;
using System.Net.Http;
using Application = System.Windows.Forms.Application;
using MessageBox = System.Windows.Forms.MessageBox;
using Microsoft.CSharp.RuntimeBinder;
using static ZENMETOR.Util.clsConfig;
using static ZENMETOR.Util.clsDBProcess;
using Microsoft.Win32;

namespace POPsAPI.Common
{
    public partial class OrdCommon
    {
        /// <summary>
        /// オーダ情報をプリンターに送信可能な形式に整形する
        /// </summary>
        private SortedList MakeKitchenContent(
                ArrayList _al,
                SortedList _basport,
                SortedList _basname,
                SortedList _basmodel,
                SortedList _retsl,
                int makeoption,
                string _tablename,
                string _saledate,
                string _check_no,
                bool AllCanceled,
                string custinfo,
                bool Rush,
                Models.KitchenMemo.OrderList ordList,
                bool isReprint,
                bool update,
                string price
            )
        {
            SortedList sl = new SortedList();

            string maxformat = "#,##0";
            string tmpformat = "";
            string deciSept = codeval(codevals("CF118", 5));
            // An empty setting means no decimals; a non-numeric one makes Convert.ToInt32 throw.
            int decimalPoint = string.IsNullOrEmpty(codevals("CF118", 6)) ? 0 : System.Convert.ToInt32(codevals("CF118", 6));
            bool is_ExportDineInOrder = codevals("CF122", 15) == "1" ? true : false;


            // With decimalPoint 2 the padding gives "00", so maxformat becomes "#,##0.00"; with 0
            // it stays "#,##0".
            if (decimalPoint > 0) { maxformat += "."; tmpformat = tmpformat.PadLeft(decimalPoint, '0'); maxformat += tmpformat; }

            // Empty input returns the empty list before _retsl or the printer lists are touched.
            if (_al.Count == 0)
            {
                return sl;
            }
            //
            // sKeyインデックス配列を作成
            //
            foreach (string[] tmparray in _al)
            {
                // sKeyインデックス配列を作成

                // sKeyインデックスが存在しない場合は、インデックスを作成
                if (!_retsl.ContainsKey(tmparray[0]))
                {
                    // Element 0 of each row is its key. Rows keep their input order within a key,
                    // and groups already in the caller's _retsl are appended to.
                    ArrayList tmpalst = new ArrayList();
                    tmpalst.Add(tmparray);
                    _retsl.Add(tmparray[0], tmpalst);
                }
                else
                {
                    // sKeyインデックスが存在する場合は、既存のインデックスに追加
                    ((ArrayList)_retsl[tmparray[0]]).Add(tmparray);
                }
            }
            // CheckConnectPort
            List<string> _keys = _retsl.Keys.OfType<object>().Select(k => k.ToString()).ToList();
            // Each printable port is kept once, so two keys moved to the same port print only
            // once.
            List<string> _printPorts = new List<string>();
            // The loop walks a snapshot of keys because it removes and adds _retsl entries as it
            // goes.
            for (int i = 0; i < _keys.Count; i++)
            {
                bool isPrint = false;
                string _cukey = _keys[i];
                string _comport = _cukey;
                string ConnectedPort = null;
                isPrint = DocumentPrinter.CheckKitchenPrintDriver(_comport);
                // The connectivity lookup runs only when setting CF149 position 14 is "1";
                // otherwise the key itself is the port and only its kitchen driver check counts.
                if (codevals("CF149", 14) == "1")
                {
                    ConnectedPort = POPs.UTIL.PrinterConnectivity.CheckKitchenPrinter(_cukey, _saledate, _check_no);
                }
                if (!string.IsNullOrWhiteSpace(ConnectedPort))
                {
                    _comport = ConnectedPort;
                    isPrint = DocumentPrinter.CheckPrintDriver(GetPORT(ConnectedPort));
                    // Single quotes are doubled before the port and POS id are placed in the
                    // query.
                    string posModel = DBSelect($"SELECT POSMODEL FROM POSUNIT WHERE UNITTYPE='{ConnectedPort.Replace("'", "''")}' AND POS_ID='{clsUtil.getposid()?.Replace("'", "''")}'", true);
                    // A new port entry copies the printer name of the original key, so the print
                    // methods can look up the new key in all three lists.
                    if (!_basport.Keys.OfType<string>().Any(m => m == ConnectedPort) && !_basname.Keys.OfType<string>().Any(m => m == ConnectedPort) && !_basmodel.Keys.OfType<string>().Any(m => m == ConnectedPort))
                    {
                        var printerSearch = _basname.OfType<DictionaryEntry>().Where(m => m.Key.ToString() == _cukey).Select(m => m.Value?.ToString()).FirstOrDefault();
                        _basport.Add(ConnectedPort, GetPORT(ConnectedPort));
                        _basname.Add(ConnectedPort, printerSearch);
                        _basmodel.Add(ConnectedPort, posModel);
                    }

                    // The group moves to the new key; when that key already has items, both
                    // groups are joined under it.
                    if (ConnectedPort != _cukey && _retsl.ContainsKey(_cukey))
                    {
                        // Example: if key A moves to B and B already holds rows, A's rows are
                        // appended to B's list and A is removed; if B holds none, A's list is
                        // stored under B.
                        ArrayList newArray = _retsl.OfType<DictionaryEntry>().Where(m => m.Key.ToString() == _cukey).Select(m => m.Value).Cast<ArrayList>().FirstOrDefault();
                        if (_retsl.ContainsKey(ConnectedPort))
                            ((ArrayList)_retsl[ConnectedPort]).AddRange(newArray);
                        else
                            _retsl.Add(ConnectedPort, newArray);
                        _retsl.Remove(_cukey);
                    }
                }
                // _comport is either the original key or the connected port, whichever the driver
                // check was made for.
                if (isPrint && !_printPorts.Contains(_comport))
                {
                    _printPorts.Add(_comport);
                }
            }
            foreach (string _comport in _printPorts)
            {
                // A listed port may have no rows here, because a later key's move can take its
                // group away.
                if (_retsl.ContainsKey(_comport))
                {
                    prttimer.Stop();
                    // Port PT103 gets label printing unless the whole order is canceled;
                    // cancellations and every other port go to direct printing.
                    if (_comport == "PT103" && !AllCanceled)
                    {
                        Label_Kitchen(_retsl, makeoption, _tablename, _saledate, _check_no, custinfo, Rush, ordList, maxformat, deciSept, is_ExportDineInOrder, _comport, m_tinfo, isReprint, update);
                    }
                    else
                    {
                        DirectPrit_Kitchen(_basname, _basmodel, _retsl, makeoption, _tablename, _saledate, _check_no, AllCanceled, custinfo, Rush, ordList, maxformat, deciSept, is_ExportDineInOrder, _comport, m_tinfo, isReprint, update);
                    }
                    prttimer.Start();
                }
            }
            // sl is never filled in this method.
            return sl;

        }
    }
}
