/*
 * Positions and styles a form's buttons from per-form layout settings read through clsConfig.
 * Callers register each button under a code with AddBtn, which records the button's current
 * location as the slot for a grid cell. SetButtonLayout then asks the configuration which code
 * belongs in each cell and moves that button to the slot, and it clones a sample control into
 * slots that have no matching button. The configured font and fore color are parsed during
 * SetButtonLayout and cached in fields, so GetBtnFont and GetBtnForeColor return the values from
 * the most recent layout pass. SetButtonEnable turns a single button on or off from the same
 * configuration source.
 */
using System;
using System.Collections;
using System.Data;
using System.Windows.Forms;
using System.Drawing;
using ZENMETOR.Util;
using Models;

namespace POPsAPI.Common
{
    public class BtnLayoutController
    {
        private string m_strBusiType = string.Empty;
        private string m_strFormType = string.Empty;

        /// <summary>
        /// Slot positions indexed as [page, row, column]. A slot that was never set stays
        /// Point.Empty, and SetButtonLayout treats that as no slot.
        /// </summary>
        private Point[,,] btnLocations;
        private int m_intXLength;
        private int m_intYLength;
        private int m_intZLength;

        /// <summary>
        /// Maps each button code to its registered control; AddBtn rejects a code that is already
        /// present.
        /// </summary>
        private Hashtable htBtns = new Hashtable();

        /// <summary>
        /// Set by the per-page SetButtonLayout before any repositioning. It stays null until a call
        /// gets past that method's first configuration check.
        /// </summary>
        private Font font;
        private Color color;

        /// <summary>
        /// Single-page layout: the page dimension is fixed at 1, so only page 0 exists and the grid
        /// is _intYLength rows by _intXLength columns.
        /// </summary>
        public BtnLayoutController(int _intXLength, int _intYLength, string _strFormType, string _strBusiType)
        {
            m_intXLength = _intXLength;
            m_intYLength = _intYLength;
            m_intZLength = 1;

            m_strFormType = _strFormType;
            m_strBusiType = _strBusiType;
            btnLocations = new Point[1, _intYLength, _intXLength];
        }

        /// <summary>
        /// Multi-page layout with _intZLength pages. The array is sized [pages, rows, columns], so
        /// X=2, Y=3, Z=4 allocates Point[4, 3, 2].
        /// </summary>
        public BtnLayoutController(int _intXLength, int _intYLength, int _intZLength, string _strFormType, string _strBusiType)
        {
            htBtns.Clear();

            m_intXLength = _intXLength;
            m_intYLength = _intYLength;
            m_intZLength = _intZLength;

            m_strFormType = _strFormType;
            m_strBusiType = _strBusiType;
            btnLocations = new Point[_intZLength, _intYLength, _intXLength];
        }

        public void SetFormType(string _strFormType)
        {
            m_strFormType = _strFormType;
        }

        public void SetBusiType(string _strBusiType)
        {
            m_strBusiType = _strBusiType;
        }

        /// <summary>
        /// Throws on a duplicate code or on an X or Y at or past the grid size. Negative
        /// coordinates are not checked here and surface as IndexOutOfRangeException from the array.
        /// The button must be a Control, and its present Location becomes page 0's slot for that
        /// cell.
        /// </summary>
        public void AddBtn(string _strBas_Btn, object _btn, int _intXOrgPosition, int _intYOrgPosition)
        {
            if (htBtns.ContainsKey(_strBas_Btn) || _intXOrgPosition >= m_intXLength || _intYOrgPosition >= m_intYLength || m_intZLength <= 0)
                throw new Exception("POS Program Exception");

            htBtns.Add(_strBas_Btn, _btn);
            btnLocations[0, _intYOrgPosition, _intXOrgPosition] = ((Control)_btn).Location;
        }

        /// <summary>
        /// Same checks as the page-0 overload. The page index is not compared with the page count,
        /// so an out-of-range page fails only at the array write.
        /// </summary>
        public void AddBtn(string _strBas_Btn, object _btn, int _intXOrgPosition, int _intYOrgPosition, int _intZOrgPosition)
        {
            if (htBtns.ContainsKey(_strBas_Btn) || _intXOrgPosition >= m_intXLength || _intYOrgPosition >= m_intYLength || m_intZLength <= 0)
                throw new Exception("POS Program Exception");

            htBtns.Add(_strBas_Btn, _btn);
            btnLocations[_intZOrgPosition, _intYOrgPosition, _intXOrgPosition] = ((Control)_btn).Location;
        }

        /// <summary>
        /// Looks up the row for this unique code under the current form and business types. With no
        /// row, the Enabled state is left as it is. ENABLECHK equal to "1" disables the button, and
        /// any other value enables it.
        /// </summary>
        public void SetButtonEnable(object _btn, string _UniqueCode)
        {
            var foundRows = clsConfig.GetBtnLayoutInfo(m_strFormType, m_strBusiType, _UniqueCode, "1");

            if (foundRows.Length <= 0)
            {
                return;
            }

            if (foundRows[0]["ENABLECHK"].ToString() == "1")
            {
                ((Control)_btn).Enabled = false;
            }
            else
            {
                ((Control)_btn).Enabled = true;
            }
        }

        /// <summary>
        /// Runs the per-page overload for pages 0 through m_intZLength - 1; each pass re-reads the
        /// style and applies it again.
        /// </summary>
        public void SetButtonLayout(object _container, bool _bApplyFont, bool _bApplyForeColor, object _defaultSampleControl)
        {
            for (int i = 0; i < m_intZLength; i++)
            {
                SetButtonLayout(_container, _bApplyFont, _bApplyForeColor, _defaultSampleControl, i);
            }
        }

        public void SetButtonLayout(object _container, bool _bApplyFont, bool _bApplyForeColor, object _defaultSampleControl, int _intpage)
        {
            // Without a form-level style row for this form type nothing is changed, including the
            // cached font and color.
            if (clsConfig.GetBtnLayoutInfo(m_strFormType, "0").Length <= 0)
            {
                return;
            }

            DataRow[] foundRows = clsConfig.GetBtnLayoutInfo(m_strFormType, "0");

            // The font family name is upper-cased and the style is always bold; FONTSIZE is
            // converted by clsUtil.str2float.
            font = new Font(foundRows[0]["FONTKIND"].ToString().ToUpper(), (float)clsUtil.str2float(foundRows[0]["FONTSIZE"]), FontStyle.Bold);
            // FONTCOLOR is read as six hex digits RRGGBB with full opacity, so "FF8000" gives
            // (255, 128, 0). A value shorter than six characters throws from Substring.
            color = Color.FromArgb(255, System.Convert.ToInt32(foundRows[0]["FONTCOLOR"].ToString().Substring(0,2), 16), System.Convert.ToInt32(foundRows[0]["FONTCOLOR"].ToString().Substring(2, 2), 16), System.Convert.ToInt32(foundRows[0]["FONTCOLOR"].ToString().Substring(4, 2), 16));

            // With an empty POS_ID the style is applied to every registered button and no button
            // is moved.
            if (string.IsNullOrEmpty(foundRows[0]["POS_ID"].ToString()))
            {
                if (_bApplyFont)
                {
                    foreach (object btn in htBtns.Values)
                    {
                        ((Control)btn).Font = this.font;
                    }
                }
                if (_bApplyForeColor)
                {
                    foreach (object btn in htBtns.Values)
                    {
                        ((Control)btn).ForeColor = this.color;
                    }
                }

                return;
            }

            // Repositioning also needs a style row for this business type; otherwise the method
            // stops after caching the style.
            if (clsConfig.GetBtnLayoutInfo(m_strFormType, m_strBusiType, "0").Length <= 0)
            {
                return;
            }

            // Walks rows (i) and columns (j). The lookup passes the column before the row. Slots
            // are always read from page 0, and _intpage only selects which configuration rows
            // apply.
            for (int i = 0; i < btnLocations.GetLength(1); i++)
            {
                for (int j = 0; j < btnLocations.GetLength(2); j++)
                {
                    foundRows = clsConfig.GetBtnLayoutInfo(clsUtil.getposid(), m_strFormType, m_strBusiType, j, i, _intpage, "0");

                    // On page 1 the cell at column 4, row 1 is left untouched; it gets neither a
                    // button nor a clone.
                    if (_intpage == 1 && j == 4 && i == 1)
                    {
                        continue;
                    }
                    // A cell with no configured code, or whose code was never registered, gets a
                    // clone of the sample control when one is given.
                    if (foundRows.Length <= 0 || htBtns[foundRows[0]["CODE"].ToString()] == null)
                    {
                        if (_defaultSampleControl != null)
                        {
                            // Point.Empty means no slot was recorded. A button registered while
                            // sitting at (0, 0) looks the same and is skipped.
                            if (btnLocations[0, i, j] == Point.Empty)
                                continue;
                            // CopyControlObject returns null for types it does not handle, so the
                            // sample must be a POSButton, CheckBox or PictureBox.
                            Control cloneControl = CopyControlObject(_defaultSampleControl as Control);
                            cloneControl.Location = btnLocations[0, i, j];
                            ScrollableControl scrollableControl = (ScrollableControl)_container;
                            scrollableControl.Controls.Add(cloneControl);
                            // Child index 0 puts the clone at the top of the container's z-order.
                            scrollableControl.Controls.SetChildIndex(cloneControl, 0);
                        }
                        continue;
                    }

                    if (btnLocations[0, i, j] == Point.Empty)
                        continue;

                    // Only matched buttons are made visible; buttons with no configured cell keep
                    // whatever Visible state they had.
                    Control btn = (Control)htBtns[foundRows[0]["CODE"].ToString()];
                    btn.Location = btnLocations[0, i, j];
                    btn.Visible = true;
                    ((ScrollableControl)_container).Controls.SetChildIndex(btn, 0);
                    if (_bApplyFont)
                    {
                        btn.Font = font;
                    }
                    if (_bApplyForeColor)
                    {
                        btn.ForeColor = color;
                    }
                }
            }
        }


        /// <summary>
        /// 기본 컨트롤을 '변경되는 레이아웃 위치에 따라서 생성 시키는 문제'로 인해 복사하여 생성하도록 함.
        /// </summary>
        /// <param name="_control">복사할 대상</param>
        public Control CopyControlObject(Control _control)
        {
            // Types are compared exactly, so a subclass of any of the three handled types is not
            // copied and null is returned. Location is not copied; the caller sets it.
            Control retControl = null;

            if (_control.GetType() == typeof(POSButton))
            {
                POSButton sampleControl = (POSButton)_control;
                // Name is copied as well, so every clone carries the sample's name; Text is not
                // copied.
                retControl = new POSButton()
                {
                    BackColor = sampleControl.BackColor,
                    BackgroundImage = sampleControl.BackgroundImage,
                    BackgroundImageLayout = sampleControl.BackgroundImageLayout,
                    CImage = sampleControl.CImage,
                    FlatAppearance = { BorderSize = sampleControl.FlatAppearance.BorderSize },
                    FlatStyle = sampleControl.FlatStyle,
                    Font = sampleControl.Font,
                    ForeColor = sampleControl.ForeColor,
                    IMGLOCK = sampleControl.IMGLOCK,
                    Name = sampleControl.Name,
                    Size = sampleControl.Size,
                };
            }
            else if (_control.GetType() == typeof(CheckBox))
            {
                CheckBox sampleControl = (CheckBox)_control;
                retControl = new CheckBox()
                {
                    Appearance = sampleControl.Appearance,
                    BackgroundImage = sampleControl.BackgroundImage,
                    BackgroundImageLayout = sampleControl.BackgroundImageLayout,
                    CausesValidation = sampleControl.CausesValidation,
                    FlatAppearance = { BorderSize = sampleControl.FlatAppearance.BorderSize },
                    FlatStyle = sampleControl.FlatStyle,
                    Font = sampleControl.Font,
                    ForeColor = sampleControl.ForeColor,
                    Size = sampleControl.Size,
                    TextAlign = sampleControl.TextAlign,
                    UseVisualStyleBackColor = sampleControl.UseVisualStyleBackColor,
                };
            }
            else if (_control.GetType() == typeof(PictureBox))
            {
                PictureBox sampleControl = (PictureBox)_control;
                retControl = new PictureBox()
                {
                    Size = sampleControl.Size,
                    BackgroundImage = sampleControl.BackgroundImage,
                    BackgroundImageLayout = sampleControl.BackgroundImageLayout,
                };
            }
            return retControl;
        }

        /// <summary>
        /// btn_layout에서 설정한 버튼색상 가져오기
        /// </summary>
        public Color GetBtnForeColor()
        {
            // Color.Empty until a SetButtonLayout call has parsed FONTCOLOR.
            return color;
        }
        public Font GetBtnFont()
        {
            // Null until SetButtonLayout has built the font.
            return font;
        }
    }
}
