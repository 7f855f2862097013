/*
 * Prints the customer receipt for a single payment slip of a sale, one full receipt per configured
 * copy. One batched SQL query loads five result sets: sale header, item lines, the slip's payment
 * row, header totals and per-type payment sums. Direct_MakeSaleBill formats the amounts once, with
 * signs forced negative for refunds. Then, for each copy, it rebuilds a list of printer commands
 * from GetContent entries. The layout depends on store settings read through clsConfig.codevals,
 * the country code setting and the print type. The item section and tax sections are handed to
 * sibling methods of the partial OrdCommon class, and each copy is sent to the "R00" printer port.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Text;

using ZENMETOR.Util;
using System.Windows.Forms;
using System.Data.SqlTypes;
using CALDEFEN;
using PayPlus;
using System.Net.Http;
using Newtonsoft.Json;
using PrintXP.POSPrinter;
using POPsMiddleEast_Certify.Helper;
using static ZENMETOR.Util.clsConfig;
using static PrintXP.POSPrinter.DocumentPrinter;
namespace POPsAPI.Common
{
	public partial class OrdCommon
	{

		/// <summary>
		/// _recno_sno carries the 12-character sale key followed by the slip number. bcancel only
		/// flips the sign of the slip's own payment amount. _enmPrintType selects the title, the
		/// sign handling and which totals appear. _payinfo is read only for the VN103 and VN105
		/// merchant and approval lines.
		/// </summary>
		public void Direct_MakeSaleBill(string _recno_sno, Boolean bcancel, Models.Enum.PrintTypeEnum _enmPrintType, Models.PAYINFO _payinfo)
		{
			// Precondition: _recno_sno must be at least 12 characters long, or Substring throws.
			// For example, "ABCDEFGHIJKL07" gives recno "ABCDEFGHIJKL" and sno "07". recno matches
			// HDATE + HNO in every query; sno matches SALE_AC.SNO.
			string recno = _recno_sno.Substring(0, 12);
			string sno = _recno_sno.Substring(12, _recno_sno.Length - 12);

			// These hold fields of the first payment row of table 2. They are filled once before
			// the copy loop and reused by every copy.
			string strAppamt = null;
			string strIDStr = null;
			string strAppNum = null;
			string strExeDate = null;
			string strCardName = null;
			string strCardCorp = null;
			string strAppDate = null;
			string strType = "";
			string strCardSubName = null;
			string strCardSubNameKor = null;
			string strAuthCode = null;

			// f is the numeric format string that getformat fills for code "110". Every printed
			// amount goes through ToString(f), so all money on the slip shares one format.
			string f = "";
			ZENMETOR.Util.clsConfig.getformat("110", ref f);


			// dSign multiplies only the slip's own APPAMT lines further down. Totals, taxes and
			// the payment breakdown take their sign from the Refund handling instead.
			double dSign = 1;

			if (bcancel)
			{
				dSign = -1.00;
			}
			else
			{
				dSign = 1.00;
			}

			// ds receives all five result sets of the batch below, in query order, as Tables[0] to
			// Tables[4]. It is disposed after the last copy prints.
			DataSet ds = new DataSet();



			// Holds a SALE_H column name rather than a value. It is concatenated into the SQL text
			// so that F_GETEMPNAME resolves either the server or the remote employee code.
			string strEmpCode = string.Empty;
			// 직원번호 COLUMN 구분 (서버 or 리모트)
			if (ZENMETOR.Util.clsConfig.codevals("CF124", 7) == "1")
			{
				strEmpCode = "SERVER_EMPCODE"; // 서버 직원코드 사용
			}
			else
			{
				strEmpCode = "REG_EMPCODE"; // 리모트 직원코드 사용
			}
			StringBuilder strSQL = new StringBuilder();
			// Result set 0 is header info for the layout: table name, business type, employee name
			// and the CHECK_LINK used for the check number and the barcode.
			strSQL.AppendLine("SELECT dbo.F_GETTABLENAME(TAB_CODE) AS TNAME, BUSI_TYPE ");
			strSQL.AppendLine(", dbo.F_GETEMPNAME(" + strEmpCode + ") AS EMPNAME, CHECK_LINK, REG_DATE ");
			// EMPCODE > strEmpCode 변경
			strSQL.AppendLine("FROM SALE_H ");
			strSQL.AppendLine("WHERE HDATE + HNO = @recno");
			strSQL.AppendLine("");
			// Result set 1 lists only top-level lines (LNO = '0') with quantity negated. Each line
			// is joined to its discount row and discount name. This method never reads it
			// directly; the Item_Print variants read it through ds.
			strSQL.AppendLine("SELECT SD.SNO, SD.LNO, SD.QTY*-1 AS QTY,IT.NAME1, SD.SPRICE as PRICE, SD.DC_AMT, IT.NAME2, IT.WEIGHTCHK ");
			strSQL.AppendLine(",SDC.DC_AMT,BD.NAME,BD.FILED1,BD.FILED2, SD.SPRICE - SD.PRICE as MPRICE,SUBSTRING(IT.UNIT,3,3) UnitCode ");
			strSQL.AppendLine("FROM SALE_D SD ");
			strSQL.AppendLine("JOIN ITEM IT ON SD.ITEM_SUBMENU = IT.ITEM_CODE ");
			strSQL.AppendLine("LEFT OUTER JOIN SALE_DC SDC ON SD.HDATE = SDC.HDATE AND SD.HNO = SDC.HNO AND SDC.SALE_DID = SD.SNO ");
			strSQL.AppendLine("LEFT OUTER JOIN BAS_D BD ON BD.BASH_CODE = LEFT(SDC.BAS_DC,2) AND BD.BASD_CODE = RIGHT(SDC.BAS_DC,3) ");
			strSQL.AppendLine("WHERE SD.HDATE + SD.HNO = @recno AND SD.LNO = '0' ");
			strSQL.AppendLine("");
			// Result set 2 is this slip's payment row(s). Only row 0 is read, so the slip must
			// have at least one SALE_AC row.
			strSQL.AppendLine("SELECT PAY_TYPE, APPTYPE, APPAMT, IDSTR, APPNO, EXPDATE, IN_NAME, COMPANYNO, CARDCOMPANY_NAME, FIELD12, FIELD4, APPDATE ");
			strSQL.AppendLine("FROM SALE_AC ");
			strSQL.AppendLine("WHERE HDATE + HNO = @recno AND SNO = @sno ");
			strSQL.AppendLine("");
			// Result set 3 is the header totals. SUBTOTAL is AMT minus DC_AMT, and TOTALDUE is
			// TAMT.
			strSQL.AppendLine("SELECT dbo.F_GETEMPNAME(" + strEmpCode + ") as EMPNAME, HDATE, HNO ");
			strSQL.AppendLine(", dbo.F_GETTABLENAME(TAB_CODE) AS TABLENAME ");
			strSQL.AppendLine(", SH.BUSI_TYPE, DEL_CHARGE, SURCHARGE, TIP_AMT ");
			strSQL.AppendLine(",(AMT-DC_AMT) AS SUBTOTAL, DC_AMT ");
			strSQL.AppendLine(",TAX1");
			strSQL.AppendLine(",TAX2");
			strSQL.AppendLine(",TAX3");
			strSQL.AppendLine(",DEL_CHARGE_TAX");
			strSQL.AppendLine(",SURCHARGE_TAX");
			strSQL.AppendLine(", TAMT AS TOTALDUE, CHECK_LINK, REG_DATE  ");
			strSQL.AppendLine("FROM SALE_H SH ");
			strSQL.AppendLine("WHERE HDATE + HNO = @recno ");
			strSQL.AppendLine("");
			// Result set 4 is grouped by PAY_TYPE, so it holds one row per payment type present.
			// Each row is non-zero in at most its own column, and the others fall to 0 through
			// ISNULL. Recalled payments and payments that are not positive are left out.
			strSQL.AppendLine("SELECT ISNULL(SUM(CASE WHEN SAC.PAY_TYPE = 'PY100' THEN SAC.APPAMT END),0) AS CASH ");
			strSQL.AppendLine(", ISNULL(SUM(CASE WHEN SAC.PAY_TYPE = 'PY101' THEN SAC.APPAMT END),0) AS CARD ");
			strSQL.AppendLine(", ISNULL(SUM(CASE WHEN SAC.PAY_TYPE = 'PY102' THEN SAC.APPAMT END),0) AS CHK ");
			strSQL.AppendLine(", ISNULL(SUM(CASE WHEN SAC.PAY_TYPE = 'PY103' THEN SAC.APPAMT END),0) AS GIFT ");
			strSQL.AppendLine(", ISNULL(SUM(CASE WHEN SAC.PAY_TYPE = 'PY104' THEN SAC.APPAMT END),0) AS INHOUSE ");
			strSQL.AppendLine(", ISNULL(SUM(CASE WHEN SAC.PAY_TYPE = 'PY105' THEN SAC.APPAMT END),0) AS POINT ");
			strSQL.AppendLine("FROM SALE_H SH ");
			strSQL.AppendLine("JOIN SALE_AC SAC ON SH.HDATE = SAC.HDATE AND SH.HNO = SAC.HNO ");
			strSQL.AppendLine("WHERE SH.HDATE + SH.HNO = @recno and SAC.RECALL_END IS NULL AND SAC.APPAMT > 0 ");
			strSQL.AppendLine("GROUP BY SAC.PAY_TYPE ");



			// Both parameters are bound by name to the whole batch. @sno appears only in result
			// set 2.
			SqlCommand cmd = new SqlCommand();
			cmd.Parameters.AddWithValue("@recno", SqlDbType.Char).Value = recno;
			cmd.Parameters.AddWithValue("@sno", SqlDbType.Char).Value = sno;

			cmd.CommandText = strSQL.ToString();
			clsDBProcess.DBSelect(cmd, ds, true);


			// DcAmt and the other money strings are parsed and then reformatted with f. Later
			// checks re-parse them with str2float, so a string such as "-0.00" still counts as
			// zero.
			string DcAmt = clsUtil.str2float(ds.Tables[3].Rows[0]["DC_AMT"].ToString()).ToString(f);
			// 세금 통계 str -> float 변환
			double tax1 = clsUtil.str2float(ds.Tables[3].Rows[0]["TAX1"].ToString());
			double tax2 = clsUtil.str2float(ds.Tables[3].Rows[0]["TAX2"].ToString());
			double tax3 = clsUtil.str2float(ds.Tables[3].Rows[0]["TAX3"].ToString());
			double deltax = clsUtil.str2float(ds.Tables[3].Rows[0]["DEL_CHARGE_TAX"].ToString());
			double surchtax = clsUtil.str2float(ds.Tables[3].Rows[0]["SURCHARGE_TAX"].ToString());

			// 합계
			string Total = clsUtil.str2float(ds.Tables[3].Rows[0]["TOTALDUE"].ToString()).ToString(f);
			string strSubTotal = clsUtil.str2float(ds.Tables[3].Rows[0]["SUBTOTAL"].ToString()).ToString(f);
			// 서차지
			string strSurch = clsUtil.str2float(ds.Tables[3].Rows[0]["SURCHARGE"].ToString()).ToString(f);
			// 딜리버리차지
			string strDeliv = clsUtil.str2float(ds.Tables[3].Rows[0]["DEL_CHARGE"].ToString()).ToString(f);
			// 팁
			string strTipAmt = clsUtil.str2float(ds.Tables[3].Rows[0]["TIP_AMT"].ToString()).ToString(f);



			// 세금 Object
			// PPA Add API TAX SETTING
			Models.TaxInfo taxInfo = POPsAPI.Helper.Util.GetTaxesInfo();


			// PPA.202110.12[2.3.0]_I_0 >> 출력 마이너스처리
			if (_enmPrintType == Models.Enum.PrintTypeEnum.Refund)
			{
				//할인
				if (!DcAmt.StartsWith("-"))
					DcAmt = "-" + DcAmt;

				//세금
				if (tax1 > 0)
					tax1 = tax1 * -1;
				if (tax2 > 0)
					tax2 = tax2 * -1;
				if (tax3 > 0)
					tax3 = tax3 * -1;
				if (deltax > 0)
					deltax = deltax * -1;
				if (surchtax > 0)
					surchtax = surchtax * -1;

				//합계
				if (!Total.StartsWith("-"))
					Total = "-" + Total;
				if (!strSubTotal.StartsWith("-"))
					strSubTotal = "-" + strSubTotal;
				if (!strTipAmt.StartsWith("-"))
					strTipAmt = "-" + strTipAmt;
				if (!strDeliv.StartsWith("-"))
					strDeliv = "-" + strDeliv;
				if (!strSurch.StartsWith("-"))
					strSurch = "-" + strSurch;
			}

			// The slip's payment row drives the final payment section. The PAY_TYPE code is mapped
			// to a label below, and an unlisted code leaves strType empty.
			string strPaytype = ds.Tables[2].Rows[0]["PAY_TYPE"].ToString();
			string strCardAppType = ds.Tables[2].Rows[0]["APPTYPE"].ToString();
			strAppamt = ds.Tables[2].Rows[0]["APPAMT"].ToString();
			strIDStr = ds.Tables[2].Rows[0]["IDSTR"].ToString();
			strAppNum = ds.Tables[2].Rows[0]["APPNO"].ToString();
			strExeDate = ds.Tables[2].Rows[0]["expdate"].ToString();
			strCardName = ds.Tables[2].Rows[0]["in_name"].ToString();
			strCardCorp = ds.Tables[2].Rows[0]["companyno"].ToString();
			strCardSubName = ds.Tables[2].Rows[0]["cardcompany_name"].ToString();
			strAppDate = ds.Tables[2].Rows[0]["appdate"].ToString();
			strType = "";

			switch (strPaytype.ToUpper())
			{
				case "PY100":
					strType = "CASH";
					break;
				case "PY101":
					strType = "CARD";
					break;
				case "PY102":
					strType = "CHECK";
					break;
				case "PY103":
					strType = "GIFT";
					break;
				case "PY104":
					strType = "INHOUSE";
					break;
				case "PY105":
					strType = "POINT";
					break;
			}
			strCardSubNameKor = ds.Tables[2].Rows[0]["field12"].ToString();
			strAuthCode = ds.Tables[2].Rows[0]["field4"].ToString();
			// Copy count defaults to 1 when CF120 entry 3 is empty. A card payment with a card
			// number (IDSTR) instead uses CF120 entry 5, defaulting to 2. A non-numeric entry
			// makes Convert.ToInt32 throw.
			var iPrintCopy = string.IsNullOrEmpty(ZENMETOR.Util.clsConfig.codevals("CF120", 3)) ? 1 : Convert.ToInt32(ZENMETOR.Util.clsConfig.codevals("CF120", 3));
			if (strType.ToUpper() == "CARD" && !string.IsNullOrEmpty(strIDStr))
			{
				if (string.IsNullOrEmpty(ZENMETOR.Util.clsConfig.codevals("CF120", 5)))
					iPrintCopy = 2;
				else
					iPrintCopy = Convert.ToInt32(ZENMETOR.Util.clsConfig.codevals("CF120", 5));
			}

			// The list is cleared at the start of each copy, and each copy prints the whole list.
			var li = new List<string[]>();
			// li is cleared rather than reallocated, so it stays the same object that was passed
			// to the ReceiptBuilder constructor.
			li.Clear();
			POPsAPI.Helper.ReceiptBuilder<DocumentPrinter> receipt = new POPsAPI.Helper.ReceiptBuilder<DocumentPrinter>(li);
			// Each pass builds one complete receipt in li and prints it. The loop therefore prints
			// iPrintCopy identical receipts.
			for (int iCopy = 0; iCopy < iPrintCopy; iCopy++)
			{
				li.Clear();
				//영수증 로고 호출 200410
				if (ZENMETOR.Util.clsConfig.codevals("CF120", 1) == "1")
				{
					// The logo image line is added first, and only when CF120 entry 1 is "1".
					li.Add(GetContent("IMAGE"));
				}
				li.Add(GetContent("FORMAT", "CENTER"));

				li.Add(GetContent("FONT", "FONT2"));
				li.Add(GetContent("STR", "STORENAME", ZENMETOR.Util.clsConfig.codevals("CF100", 1)));
				li.Add(GetContent("FONT", "FONT1"));

				// 가맹점 주소
				if (ZENMETOR.Util.clsConfig.codevals("CF100", 4).Length > 0)
				{
					li.Add(GetContent("STR", "", ZENMETOR.Util.clsConfig.codevals("CF100", 4)));
				}
				//도시, 주, 지역번호 200723
				if (ZENMETOR.Util.clsConfig.codevals("CF100", 11).Length > 0 || ZENMETOR.Util.clsConfig.codevals("CF100", 12).Length > 0 || ZENMETOR.Util.clsConfig.codevals("CF100", 5).Length > 0)
				{
					// City, state and postal parts are joined with spaces. The line prints if any
					// one of them is non-empty, so blank parts leave extra spaces.
					li.Add(GetContent("STR", "", ZENMETOR.Util.clsConfig.codevals("CF100", 11) + " " + ZENMETOR.Util.clsConfig.codevals("CF100", 12) + " " + ZENMETOR.Util.clsConfig.codevals("CF100", 5)));
				}

				// 연락처
				if (ZENMETOR.Util.clsConfig.codevals("SR102", 1).Length > 0)
				{
					li.Add(GetContent("STR", "", ZENMETOR.Util.clsConfig.codevals("SR102", 1)));
				}

				#region [베트남]
				string countrycode = ZENMETOR.Util.clsConfig.codevals("CF143", 1);

				// 베트남 주문번호 
				if (countrycode == "VN106" && !string.IsNullOrEmpty(strAppDate))
				{
					string strDate = strAppDate;
					string year = strDate.Substring(0, 4);
					string mon = strDate.Substring(4, 2);
					string day = strDate.Substring(6, 2);
					string hour = strDate.Substring(8, 2);
					string min = strDate.Substring(10, 2);
					string sec = strDate.Substring(12, 2);

					li.Add(GetContent("STR", "", ""));

					if (_enmPrintType == Models.Enum.PrintTypeEnum.UnPay)
						li.Add(GetContent("STR", "", ZENMETOR.Util.clsConfig.getprintmsg("6259") + " : " + mon + " /" + day + "/" + year + " " + hour + ":" + min + ":" + sec));
					else
						li.Add(GetContent("STR", "", mon + "/" + day + "/" + year + " " + hour + ":" + min + ":" + sec));

					li.Add(GetContent("STR", "", ""));
					li.Add(GetContent("STR", "ALIGNDOUBLE", Str2Content(ZENMETOR.Util.clsConfig.getprintmsg("6255") + " : " + ZENMETOR.Util.clsConfig.codevals("CF143", 5), ZENMETOR.Util.clsConfig.getprintmsg("6260") + " : " + ZENMETOR.Util.clsConfig.codevals("CF143", 3))));
				}
				else
				{
					li.Add(GetContent("STR", "", ""));
				}
				#endregion
				// In demo activation, a reversed bold banner is inserted before the title.
				if (ActiviationHelper.GetInfo().Type == KeyStatus.Demo)
				{

					li.Add(GetContent("FONT", "BOLD5"));
					li.Add(GetContent("STR", "REVR", "This is demo version.    "));
					li.Add(GetContent("FONT", "FONT1"));
					li.Add(GetContent("STR", "", ""));
				}

				li.Add(GetContent("FONT", "FONT2"));

				// The title is picked per print type. A print type not listed in the switch adds
				// no title line.
				if (countrycode == "VN105" || countrycode == "VN103")
				{
					switch (_enmPrintType)
					{
						case Models.Enum.PrintTypeEnum.Receipt:
							li.Add(GetContent("STR", "", ZENMETOR.Util.clsConfig.getprintmsg("1443")));
							break;
						case Models.Enum.PrintTypeEnum.Void:
							li.Add(GetContent("STR", "", ZENMETOR.Util.clsConfig.getprintmsg("6047")));
							break;
						case Models.Enum.PrintTypeEnum.Refund:
							li.Add(GetContent("STR", "", ZENMETOR.Util.clsConfig.getprintmsg("5373")));
							break;
						case Models.Enum.PrintTypeEnum.UnPay:
							li.Add(GetContent("STR", "", ZENMETOR.Util.clsConfig.getprintmsg("1766")));
							break;
					}
				}
				else
				{
					switch (_enmPrintType)
					{
						case Models.Enum.PrintTypeEnum.Receipt:
							li.Add(GetContent("STR", "", ZENMETOR.Util.clsConfig.getprintmsg("1443")));
							break;
						case Models.Enum.PrintTypeEnum.Void:
							li.Add(GetContent("STR", "", ZENMETOR.Util.clsConfig.getprintmsg("6047")));
							break;
						case Models.Enum.PrintTypeEnum.Refund:
							li.Add(GetContent("STR", "", ZENMETOR.Util.clsConfig.getprintmsg("5373")));
							break;
						case Models.Enum.PrintTypeEnum.UnPay:
							li.Add(GetContent("STR", "", ZENMETOR.Util.clsConfig.getprintmsg("1766")));
							break;
					}
				}

				// S / 201211 / 체크넘버 추가 & 수정
				li.Add(GetContent("FONT", "FONT2"));
				li.Add(GetContent("FORMAT", "NEAR"));
				//베트남
				if (countrycode != "VN105" && countrycode != "VN103" && ZENMETOR.Util.clsConfig.codevals("CF120", 19) != "1")
				{
					li.Add(GetContent("STR", "", ""));
					li.Add(GetContent("FONT", "FONT2"));
					li.Add(GetContent("FORMAT", "CENTER"));
					li.Add(GetContent("STR", "", MaskCheckNo(ds.Tables[0].Rows[0]["CHECK_LINK"].ToString())));
					li.Add(GetContent("FONT", "FONT2"));
					li.Add(GetContent("FORMAT", "NEAR"));
					li.Add(GetContent("STR", "", ""));
				}
				//E /# 
				//베트남 청구서 양식 변경
				//조건 수정
				if (countrycode == "VN105" || countrycode == "VN103")
				{
					li.Add(GetContent("STR", "", ""));
					li.Add(GetContent("FONT", "FONT1"));
					if (countrycode == "VN105")
						li.Add(GetContent("STR", "", ZENMETOR.Util.clsConfig.getprintmsg("6255") + " : " + ZENMETOR.Util.clsConfig.codevals("CF143", 4)));
					if (countrycode == "VN103")
						li.Add(GetContent("STR", "", ZENMETOR.Util.clsConfig.getprintmsg("6255") + " : " + _payinfo.MerchantID));
					li.Add(GetContent("STR", "ALIGNDOUBLE", Str2Content(DateTime.Now.ToString(), ZENMETOR.Util.clsConfig.getprintmsg("6256") + " : " + ZENMETOR.Util.clsUtil.getposid())));
					if (countrycode == "VN105")
						li.Add(GetContent("STR", "", ZENMETOR.Util.clsConfig.getprintmsg("6257") + " # : " + _payinfo.InvoiceNum));
					if (countrycode == "VN103")
						li.Add(GetContent("STR", "ALIGNDOUBLE", Str2Content(ZENMETOR.Util.clsConfig.getprintmsg("6225") + " #: " + _payinfo.strappno, ZENMETOR.Util.clsConfig.getprintmsg("6257") + " #: " + _payinfo.InvoiceNum)));
				}
				else
				{
					li.Add(GetContent("STR", "ALIGNDOUBLE", Str2Content("", ZENMETOR.Util.clsConfig.getprintmsg("6256") + " : " + ZENMETOR.Util.clsUtil.getposid())));
				}
				// The left column depends on BUSI_TYPE: a label for E, R and C, and the table name
				// for T and for any other value. For E and T, CF124 entry 11 = "1" replaces the
				// left text with six spaces so only the employee name shows.
				if (ds.Tables[0].Rows[0]["BUSI_TYPE"].ToString() == "E") // 배달차지
				{
					if (ZENMETOR.Util.clsConfig.codevals("CF124", 11) != "1") // 서버직원번호 사용
					{
						li.Add(GetContent("STR", "ALIGNDOUBLE", Str2Content(ZENMETOR.Util.clsConfig.getprintmsg("5451"), ds.Tables[0].Rows[0]["EMPNAME"].ToString())));
					}
					else
					{
						li.Add(GetContent("STR", "ALIGNDOUBLE", Str2Content("      ", ds.Tables[0].Rows[0]["EMPNAME"].ToString()))); // 숨김
					}
				}
				else if (ds.Tables[0].Rows[0]["BUSI_TYPE"].ToString() == "T")
				{
					if (ZENMETOR.Util.clsConfig.codevals("CF124", 11) != "1") // 서버직원번호 사용
					{
						li.Add(GetContent("STR", "ALIGNDOUBLE", Str2Content(ds.Tables[0].Rows[0]["TNAME"].ToString(), ds.Tables[0].Rows[0]["EMPNAME"].ToString())));
					}
					else
					{
						li.Add(GetContent("STR", "ALIGNDOUBLE", Str2Content("      ", ds.Tables[0].Rows[0]["EMPNAME"].ToString()))); // 숨김
					}
				}
				else if (ds.Tables[0].Rows[0]["BUSI_TYPE"].ToString() == "R") // TakeOut
				{
					li.Add(GetContent("STR", "ALIGNDOUBLE", Str2Content(ZENMETOR.Util.clsConfig.getprintmsg("1137"), ds.Tables[0].Rows[0]["EMPNAME"].ToString())));
				}
				else if (ds.Tables[0].Rows[0]["BUSI_TYPE"].ToString() == "C") // DineIn                    
				{
					li.Add(GetContent("STR", "ALIGNDOUBLE", Str2Content(ZENMETOR.Util.clsConfig.getprintmsg("1136"), ds.Tables[0].Rows[0]["EMPNAME"].ToString())));
				}
				else
				{
					li.Add(GetContent("STR", "ALIGNDOUBLE", Str2Content(ds.Tables[0].Rows[0]["TNAME"].ToString(), ds.Tables[0].Rows[0]["EMPNAME"].ToString())));
				}
				li.Add(GetContent("FONT", "FONT1"));
				li.Add(GetContent("STR", "LINE1"));

				// Tax ID numbers
				if (WriteTaxIDs(li, taxInfo))
					receipt.AddLine(1);

				// CF120 entry 2 selects the item layout: F1100 gives one line per item and F1101
				// two lines. CF120 entry 10 = "1" chooses the per-menu variant of each. Any other
				// value prints no item lines.
				string strReceiptType = ZENMETOR.Util.clsConfig.codevals("CF120", 2);
				switch (strReceiptType)
				{
					case "F1100":
						if (ZENMETOR.Util.clsConfig.codevals("CF120", 10) == "1")
						{
							Item_Print2(ds, li, _enmPrintType, "R");  // 상품메뉴별 출력변경
						}
						else
						{
							Item_Print(ds, li, _enmPrintType, "R");
						}
						break;
					case "F1101":
						if (ZENMETOR.Util.clsConfig.codevals("CF120", 10) == "1") // 상품명 줄바꿈
						{
							// 가격표기 두줄
							Item_2Line_Print2(ds, li, _enmPrintType); // 상품메뉴별 출력변경
						}
						else
						{
							Item_2Line_Print(ds, li, _enmPrintType);
						}
						break;
				}
				li.Add(GetContent("STR", "LINE1"));
				li.Add(GetContent("FONT", "FONT1"));
				// SUBTOTAL already has the discount removed, so adding DcAmt back prints the gross
				// amount. For AMT 50 and DC_AMT 5, SUBTOTAL is 45 and 45 + 5 prints 50. For a
				// refund, -45 + -5 prints -50.
				li.Add(GetContent("STR", "ALIGNDOUBLE", Str2Content(ZENMETOR.Util.clsConfig.getprintmsg("1595") + " : ", (clsUtil.str2float(strSubTotal) + clsUtil.str2float(DcAmt)).ToString(f))));

				// The discount and net lines appear only when there is a discount. Surcharge,
				// delivery and tip lines below likewise print only when non-zero.
				if (clsUtil.str2float(DcAmt) != 0)
				{
					li.Add(GetContent("STR", "ALIGNDOUBLE", Str2Content(ZENMETOR.Util.clsConfig.getprintmsg("1612") + " : ", DcAmt)));
					li.Add(GetContent("STR", "ALIGNDOUBLE", Str2Content(ZENMETOR.Util.clsConfig.getprintmsg("1645") + " : ", strSubTotal)));
				}

				if (clsUtil.str2float(strSurch) != 0)
				{
					li.Add(GetContent("STR", "ALIGNDOUBLE", Str2Content(ZENMETOR.Util.clsConfig.getprintmsg("1376") + " : ", strSurch)));
				}

				if (clsUtil.str2float(strDeliv) != 0)
				{
					li.Add(GetContent("STR", "ALIGNDOUBLE", Str2Content(ZENMETOR.Util.clsConfig.getprintmsg("1517") + " : ", strDeliv)));
				}

				if (clsUtil.str2float(strTipAmt) != 0)
				{
					li.Add(GetContent("STR", "ALIGNDOUBLE", Str2Content(ZENMETOR.Util.clsConfig.getprintmsg("5257") + " : ", strTipAmt)));
				}

				// Tax lines use the possibly negated tax values computed before the loop.
				WriteTaxValues(li, taxInfo, tax1, tax2, tax3, surchtax, deltax);

				li.Add(GetContent("STR", "LINE1"));

				// Total due is left off for Refund and UnPay slips.
				if (_enmPrintType != Models.Enum.PrintTypeEnum.Refund && _enmPrintType != Models.Enum.PrintTypeEnum.UnPay)
				{
					li.Add(GetContent("FONT", "FONT1"));
					li.Add(GetContent("STR", "ALIGNDOUBLE", Str2Content(ZENMETOR.Util.clsConfig.getprintmsg("1594") + " : ", clsUtil.str2float(Total).ToString(f))));
					li.Add(GetContent("FONT", "FONT1"));
				}

				//# 26622 Refund 금액 표시 => 비자료 수정하여 오류 발생하여 영수증 문제 발생하여 환불되었다가 취소가 오류발생 처리함. 2015-09-04
				if (_enmPrintType != Models.Enum.PrintTypeEnum.Refund)
				{
					// The breakdown of every payment type on the sale prints for all types except
					// Refund. Because each grouped row is non-zero in only one column, each row
					// yields at most one line.
					foreach (DataRow row in ds.Tables[4].Rows)
					{
						if (clsUtil.str2float(row["CASH"].ToString()) != 0)
						{
							li.Add(GetContent("STR", "ALIGNDOUBLE", Str2Content(ZENMETOR.Util.clsConfig.getprintmsg("1584") + " : ", clsUtil.str2float(row["CASH"].ToString()).ToString(f))));
							li.Add(GetContent("STR", "LINE1"));
						}

						if (clsUtil.str2float(row["CARD"].ToString()) != 0)
						{
							li.Add(GetContent("STR", "ALIGNDOUBLE", Str2Content(ZENMETOR.Util.clsConfig.getprintmsg("5198") + " : ", clsUtil.str2float(row["CARD"].ToString()).ToString(f))));
						}

						if (clsUtil.str2float(row["CHK"].ToString()) != 0)
						{
							li.Add(GetContent("STR", "ALIGNDOUBLE", Str2Content(ZENMETOR.Util.clsConfig.getprintmsg("1586") + " : ", clsUtil.str2float(row["CHK"].ToString()).ToString(f))));
							li.Add(GetContent("STR", "LINE1"));
						}

						if (clsUtil.str2float(row["GIFT"].ToString()) != 0)
						{
							li.Add(GetContent("STR", "ALIGNDOUBLE", Str2Content(ZENMETOR.Util.clsConfig.getprintmsg("1886") + " : ", clsUtil.str2float(row["GIFT"].ToString()).ToString(f))));
							li.Add(GetContent("STR", "LINE1"));
						}

						if (clsUtil.str2float(row["INHOUSE"].ToString()) != 0)
						{
							li.Add(GetContent("STR", "ALIGNDOUBLE", Str2Content(ZENMETOR.Util.clsConfig.getprintmsg("1644") + " : ", clsUtil.str2float(row["INHOUSE"].ToString()).ToString(f))));
							li.Add(GetContent("STR", "LINE1"));
						}

						if (clsUtil.str2float(row["POINT"].ToString()) != 0)
						{
							li.Add(GetContent("STR", "ALIGNDOUBLE", Str2Content(ZENMETOR.Util.clsConfig.getprintmsg("2100"), clsUtil.str2float(row["POINT"].ToString()).ToString(f))));
							li.Add(GetContent("STR", "LINE1"));
						}
					}
				}
				li.Add(GetContent("FONT", "FONT1"));

				// This is the slip's own payment amount, signed by dSign. Non-card types print
				// their label. An unmatched pay type prints just " : " with the amount.
				if (strType != "CARD")
				{
					li.Add(GetContent("STR", "ALIGNDOUBLE", Str2Content(strType + " : ", (clsUtil.str2float(strAppamt) * dSign).ToString(f))));
				}
				else
				{
					//베트남 결제방식 추가
					if (countrycode == "VN106" || countrycode == "VN105" || countrycode == "VN103")
					{
						// For VN106, VN105 and VN103, the card label is prefixed with FIELD4 from
						// the payment row.
						li.Add(GetContent("STR", "ALIGNDOUBLE", Str2Content(strAuthCode + " " + strType + " : ", (clsUtil.str2float(strAppamt) * dSign).ToString(f))));
					}
					else
					{
						li.Add(GetContent("STR", "ALIGNDOUBLE", Str2Content(strType + " : ", (clsUtil.str2float(strAppamt) * dSign).ToString(f))));
					}
					// ===========	
					// 최소 금액 이상만 전표 인쇄
					bool isMinimumpaid = false;
					// CF120 entry 7 is a threshold, treated as 0 when empty. isMinimumpaid becomes
					// true only when the threshold is positive and the slip amount is below it.
					// For a threshold of 25 and an amount of 20, the flag is true. This later
					// swaps the signature block for the sign-exempt message.
					double dMin = string.IsNullOrEmpty(ZENMETOR.Util.clsConfig.codevals("CF120", 7)) ? 0.00 : clsUtil.str2float(ZENMETOR.Util.clsConfig.codevals("CF120", 7));
					if (dMin > 0.00)
					{
						if (clsUtil.str2float(strAppamt) < dMin)
						{
							isMinimumpaid = true;
						}
						else
						{
							isMinimumpaid = false;
						}
					}
					else
					{
						isMinimumpaid = false;
					}
					// ===========	

					// #26842 서버이전 전 영수증 CARD 다국어 처리 => 이이슈 paypal api 결재건으로 체리 관련 처리함.

					//#19.6.29 베트남 영수증 BIO-296 추가
					li.Add(GetContent("FONT", "FONT1"));
					// The card number always prints as twelve asterisks plus the last four digits
					// from CreditInfo.creditlast4digit. VN106 labels it with both card company
					// names.
					if (!string.IsNullOrEmpty(strIDStr))
					{
						if (countrycode == "VN106")
						{
							li.Add(GetContent("STR", "ALIGNDOUBLE", Str2Content(strCardSubNameKor + " " + strCardSubName + " : ", "************" + CreditInfo.creditlast4digit(strIDStr))));
						}
						else
						{
							li.Add(GetContent("STR", "ALIGNDOUBLE", Str2Content(ZENMETOR.Util.clsConfig.getprintmsg("6239") + " : ", "************" + CreditInfo.creditlast4digit(strIDStr))));
						}
					}
					// The expiry date is never printed. Its presence only triggers a fixed "XX/XX"
					// line.
					if (!string.IsNullOrEmpty(strExeDate))
						li.Add(GetContent("STR", "ALIGNDOUBLE", Str2Content(ZENMETOR.Util.clsConfig.getprintmsg("5537") + " : ", "XX/XX")));
					// The cardholder name prints only when CF120 entry 17 is "1". The same gate
					// applies to the name under the signature line.
					if (!string.IsNullOrEmpty(strCardName) && ZENMETOR.Util.clsConfig.codevals("CF120", 17) == "1")
						li.Add(GetContent("STR", "ALIGNDOUBLE", Str2Content(ZENMETOR.Util.clsConfig.getprintmsg("6240") + " : ", strCardName)));
					//#19.6.29 베트남 영수증 BIO-296 추가 조건 추가
					if (!string.IsNullOrEmpty(strCardSubName) && countrycode != "VN106")
						li.Add(GetContent("STR", "ALIGNDOUBLE", Str2Content(ZENMETOR.Util.clsConfig.getprintmsg("6241") + " : ", strCardSubName)));
					if (!string.IsNullOrEmpty(strAppNum))
					{
						string stapp = strAppNum;
						// Approval numbers longer than 12 characters keep only their last 12. For
						// example, "ABCDEFGHIJKLMNO" becomes "DEFGHIJKLMNO".
						if (stapp.Length > 12)
							stapp = strAppNum.Substring(stapp.Length - 12, 12);
						//#PPA19.6.29 베트남 영수증 BIO-296 추가 START
						//Case별 분리
						if (countrycode == "VN106")
							li.Add(GetContent("STR", "ALIGNDOUBLE", Str2Content(ZENMETOR.Util.clsConfig.getprintmsg("5896") + " : ", stapp)));
						else if (countrycode == "VN105")
							li.Add(GetContent("STR", "ALIGNDOUBLE", Str2Content(ZENMETOR.Util.clsConfig.getprintmsg("6242") + " : ", stapp)));
						else if (countrycode == "VN103")
							li.Add(GetContent("STR", "ALIGNDOUBLE", Str2Content(ZENMETOR.Util.clsConfig.getprintmsg("6243") + " : ", _payinfo.AuthCode)));
						else if (countrycode == "VN102")
							li.Add(GetContent("STR", "ALIGNDOUBLE", Str2Content(ZENMETOR.Util.clsConfig.getprintmsg("6243") + " : ", _payinfo.AuthCode)));
						else
							li.Add(GetContent("STR", "ALIGNDOUBLE", Str2Content(ZENMETOR.Util.clsConfig.getprintmsg("6244") + " : ", stapp)));
						//#PPA19.6.29 베트남 영수증 BIO-296 추가 END
					}

					li.Add(GetContent("FONT", "FONT2"));
					if (!string.IsNullOrEmpty(strIDStr))
					{
						// The card amount summary depends on print type. Refund and UnPay force
						// the amount negative as -|amount × dSign|, so 20 prints -20 whatever
						// bcancel is. Other types print amount × dSign.
						switch (_enmPrintType)
						{
							case Models.Enum.PrintTypeEnum.Refund:
								li.Add(GetContent("STR", "LINE1"));
								li.Add(GetContent("FONT", "FONT1"));
								li.Add(GetContent("STR", "ALIGNDOUBLE", Str2Content(ZENMETOR.Util.clsConfig.getprintmsg("6270") + " : ", (Math.Abs(clsUtil.str2float(strAppamt) * dSign) * -1).ToString(f))));
								if (countrycode == "VN105" || countrycode == "VN103")
								{
									li.Add(GetContent("FORMAT", "CENTER"));
									li.Add(GetContent("FONT", "FONT2"));
									li.Add(GetContent("STR", "", ""));
									li.Add(GetContent("STR", "", ZENMETOR.Util.clsConfig.getprintmsg("6248")));
									li.Add(GetContent("STR", "", ""));
								}
								break;
							case Models.Enum.PrintTypeEnum.UnPay:
								li.Add(GetContent("STR", "LINE1"));
								li.Add(GetContent("FONT", "FONT1"));
								li.Add(GetContent("STR", "ALIGNDOUBLE", Str2Content(ZENMETOR.Util.clsConfig.getprintmsg("6227") + " : ", (Math.Abs(clsUtil.str2float(strAppamt) * dSign) * -1).ToString(f))));
								break;
							default:
								li.Add(GetContent("STR", "LINE1"));
								li.Add(GetContent("FONT", "FONT1"));
								li.Add(GetContent("STR", "ALIGNDOUBLE", Str2Content(ZENMETOR.Util.clsConfig.getprintmsg("6270") + " : ", (clsUtil.str2float(strAppamt) * dSign).ToString(f))));
								if (countrycode == "VN105" || countrycode == "VN103")
								{
									li.Add(GetContent("FORMAT", "CENTER"));
									li.Add(GetContent("FONT", "FONT2"));
									li.Add(GetContent("STR", "", ""));
									li.Add(GetContent("STR", "", ZENMETOR.Util.clsConfig.getprintmsg("6248")));
									li.Add(GetContent("STR", "", ""));
								}
								break;
						}
						li.Add(GetContent("FONT", "FONT1"));
						li.Add(GetContent("STR", "", ""));
						//AGREEMENT TEXT
						//Case별 분리
						if (_enmPrintType != Models.Enum.PrintTypeEnum.Refund && isMinimumpaid == false)
						{
							li.Add(GetContent("FONT", "FONT1"));
							li.Add(GetContent("FORMAT", "CENTER"));
							li.Add(GetContent("STR", "MEMO", strAgreementMsg));
							li.Add(GetContent("FORMAT", "NEAR"));
							li.Add(GetContent("STR", "", ""));
							li.Add(GetContent("STR", "", ""));
							li.Add(GetContent("FONT", "UNDERLINE3"));
							li.Add(GetContent("STR", "ALIGNDOUBLE", Str2Content(ZENMETOR.Util.clsConfig.getprintmsg("6246") + " :", "_________________________")));
							li.Add(GetContent("STR", "", ""));
							li.Add(GetContent("FONT", "FONT1"));
							li.Add(GetContent("FORMAT", "CENTER"));
							if (!string.IsNullOrEmpty(strCardName) && ZENMETOR.Util.clsConfig.codevals("CF120", 17) == "1")
								li.Add(GetContent("STR", "", strCardName));
							li.Add(GetContent("FORMAT", "NEAR"));
							li.Add(GetContent("FONT", "FONT1"));
							li.Add(GetContent("STR", "LINE1"));
						}
						else if (_enmPrintType != Models.Enum.PrintTypeEnum.Refund)
						{
							li.Add(GetContent("FORMAT", "CENTER"));
							li.Add(GetContent("STR", "MEMO", strSignExempt));
							li.Add(GetContent("FORMAT", "NEAR"));
							li.Add(GetContent("FONT", "FONT1"));
							li.Add(GetContent("STR", "LINE1"));
						}
					}
					else
					{
						// A card payment without a card number prints just the card amount line
						// and a separator.
						li.Add(GetContent("STR", "ALIGNDOUBLE", Str2Content(ZENMETOR.Util.clsConfig.getprintmsg("5198") + " : ", (clsUtil.str2float(strAppamt) * dSign).ToString(f))));
						li.Add(GetContent("STR", "LINE1"));
					}
				}
				//출력 TIME 베트남 출력 포멧 변경
				if (countrycode != "VN105" && countrycode != "VN103")
				{
					li.Add(GetContent("FONT", "FONT1"));
					li.Add(GetContent("STR", "", DateTime.Now.ToString()));
					li.Add(GetContent("STR", "", ""));
					li.Add(GetContent("STR", "", ""));
				}
				//VN-MOMO Refund Policy
				if (countrycode == "VN106" && strType.Substring(0, 4) == "CARD")
				{
					//Refund Policy
					li.Add(GetContent("FORMAT", "CENTER"));
					li.Add(GetContent("STR", "", ""));
					li.Add(GetContent("STR", "MEMO", strRefundPolicytMsg));
					li.Add(GetContent("FORMAT", "NEAR"));
				}
				//VN-Netpay Refund Policy
				if (countrycode == "VN103")
				{
					//Refund Policy
					li.Add(GetContent("FORMAT", "CENTER"));
					li.Add(GetContent("STR", "", ""));
					li.Add(GetContent("STR", "MEMO", strRefundMsg_NETePay));
					li.Add(GetContent("FORMAT", "NEAR"));
				}
				// With CF120 entry 13 = "1", CHECK_LINK is printed as a CODE39 barcode.
				if (ZENMETOR.Util.clsConfig.codevals("CF120", 13) == "1")   // BarCode 출력
				{
					li.Add(GetContent("BARCODE", "CODE39", ds.Tables[0].Rows[0]["CHECK_LINK"].ToString()));
				} // 200422
				li.Add(GetContent("STR", "", ""));
				li.Add(GetContent("FORMAT", "CENTER"));
				li.Add(GetContent("STR", "", ZENMETOR.Util.clsConfig.getprintmsg("6271")));
				li.Add(GetContent("STR", "", ""));
				li.Add(GetContent("FORMAT", "CENTER"));
				li.Add(GetContent("STR", "", ZENMETOR.Util.clsConfig.getprintmsg("6252")));
				li.Add(GetContent("STR", "", ""));

				//PrintGW 포트 오류 2015-05-07
				DocumentPrinter cd = new DocumentPrinter($"{clsConfig.GetPORT("R00")}", CALDEFEN.clsPOSPrint.PRINTTYPE.PCUBE, "R00");
				cd.PrintData(li, 1);
				cd.Dispose();
			}
			// ds is released only after all copies print, since every pass reads from it.
			ds.Dispose();
		}

	}
}
