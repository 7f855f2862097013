/*
 * Tests BtnLayoutController, which positions, styles and enables buttons from BTN_LAYOUT rows of
 * form type ORDER. Each test builds a controller from a grid size, a form type and a business
 * type. It places POSButtons on a 400 by 200 panel, registers them with AddBtn under a code and a
 * grid slot, and inserts layout rows before calling SetButtonLayout or SetButtonEnable. Dispose
 * deletes the ORDER rows and the panel.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using POPsAPI.Common;
using Xunit;
using ZENMETOR.Util;

namespace POPsAPI.Tests
{
    [Collection("db")]
    public class ButtonLayoutTests : IDisposable
    {
        /// <summary>
        /// This panel holds every placed button and is the container passed to SetButtonLayout.
        /// </summary>
        private readonly Panel screen = new Panel { Size = new Size(400, 200) };

        public void Dispose()
        {
            Database.Exec("DELETE FROM BTN_LAYOUT WHERE FORM_TYPE = 'ORDER'");
            screen.Dispose();
        }

        /// <summary>A button placed on the screen at a slot of the grid (100 px apart).</summary>
        private POSButton Placed(string name, int x, int y)
        {
            // Slot (x, y) sits at (10 + 100·x, 10 + 100·y), so slot (1, 0) is at (110, 10). The 90
            // px buttons leave a 10 px gap between slots.
            var btn = new POSButton { Name = name, Text = name, Location = new Point(10 + 100 * x, 10 + 100 * y), Size = new Size(90, 90) };
            screen.Controls.Add(btn);
            return btn;
        }

        /// <summary>
        /// Position rows use LAYOUT_TYPE '0'. The default colour FF8000 is what the tests expect as
        /// RGB 255, 128, 0.
        /// </summary>
        private static void Layout(string busi, string posId, string code, int x, int y, int page, string font = "Arial", string size = "14", string color = "FF8000")
        {
            Database.Exec("INSERT INTO BTN_LAYOUT (FORM_TYPE, BUSI_TYPE, LAYOUT_TYPE, POS_ID, CODE, X, Y, PAGE, FONTKIND, FONTSIZE, FONTCOLOR) " +
                          $"VALUES ('ORDER', '{busi}', '0', '{posId}', '{code}', {x}, {y}, {page}, '{font}', '{size}', '{color}')");
        }

        [Fact]
        public void TerminalLayoutMovesButtonsAndFillsEmptySlots()
        {
            var layout = new BtnLayoutController(3, 2, "ORDER", "D");
            POSButton pay = Placed("Pay", 0, 0), print = Placed("Print", 1, 0), hold = Placed("Hold", 2, 0);
            Placed("Spare", 0, 1);
            layout.AddBtn("PAY", pay, 0, 0);
            layout.AddBtn("PRINT", print, 1, 0);
            layout.AddBtn("HOLD", hold, 2, 0);
            // Spare was the fourth control added, so it is index 3.
            layout.AddBtn("SPARE", screen.Controls[3], 0, 1);
            // POS_ID 01 swaps PAY and PRINT. The only row for slot (0, 1) belongs to POS_ID 02,
            // and SPARE has no row, so the test expects a copy of sample in that slot.
            Layout("D", "01", "PRINT", 0, 0, 0);
            Layout("D", "01", "PAY", 1, 0, 0);
            Layout("D", "01", "HOLD", 2, 0, 0);
            Layout("D", "02", "HOLD", 0, 1, 0);
            var sample = new POSButton { Name = "Blank", Size = new Size(90, 90), BackColor = Color.Gray };

            layout.SetButtonLayout(screen, true, true, sample);

            Assert.Equal(new Point(10, 10), print.Location);
            Assert.Equal(new Point(110, 10), pay.Location);
            Assert.Equal(new Point(210, 10), hold.Location);
            Control blank = screen.Controls.Cast<Control>().Single(c => c.Name == "Blank");
            Assert.Equal(new Point(10, 110), blank.Location);
            Assert.Equal(Color.Gray, blank.BackColor);
            // Index 0 puts the blank at the front of the panel's z-order.
            Assert.Equal(0, screen.Controls.GetChildIndex(blank));
            Assert.Equal(Color.FromArgb(255, 255, 128, 0), pay.ForeColor);
            Assert.Equal(14f, pay.Font.Size);
            // Bold is expected even though no layout column sets it.
            Assert.True(pay.Font.Bold);
            Assert.Equal(layout.GetBtnFont(), hold.Font);
            Assert.Equal(Color.FromArgb(255, 128, 0), layout.GetBtnForeColor());
        }
            [Fact]
        public void WithoutTerminalLayoutOnlyFontAndColourChange()
        {
            var layout = new BtnLayoutController(2, 1, "ORDER", "D");
            POSButton pay = Placed("Pay", 0, 0), print = Placed("Print", 1, 0);
            layout.AddBtn("PAY", pay, 0, 0);
            layout.AddBtn("PRINT", print, 1, 0);
            Font before = pay.Font;

            // With no layout rows, GetBtnFont is null and the buttons keep their own Font
            // instance.
            layout.SetButtonLayout(screen, true, true, null);
            Assert.Null(layout.GetBtnFont());
            Assert.Same(before, pay.Font);

            // This row is for business type T with no POS_ID, while the controller's type is D.
            Layout("T", "", "PRINT", 0, 0, 0, "Verdana", "11.5", "0000FF");
            // The positions stay put and the font size is applied. Because the second flag is
            // false, the colour is read but not given to the buttons.
            layout.SetButtonLayout(screen, true, false, null);
            Assert.Equal(new Point(10, 10), pay.Location);
            Assert.Equal(new Point(110, 10), print.Location);
            Assert.Equal(11.5f, print.Font.Size);
            Assert.Equal(Color.FromArgb(0, 0, 255), layout.GetBtnForeColor());
            Assert.NotEqual(layout.GetBtnForeColor(), print.ForeColor);

            // With the second flag true, pay takes the stored blue colour.
            layout.SetButtonLayout(screen, false, true, null);
            Assert.Equal(Color.FromArgb(0, 0, 255), pay.ForeColor);
        }

        [Fact]
        public void EnableSettingDisablesOrEnablesAButton()
        {
            var layout = new BtnLayoutController(2, 1, "ORDER", "R");
            // LAYOUT_TYPE '1' rows carry ENABLECHK. The test expects '1' to disable a button and
            // '0' to enable it, while HOLD has no row and stays disabled.
            Database.Exec("INSERT INTO BTN_LAYOUT (FORM_TYPE, BUSI_TYPE, LAYOUT_TYPE, CODE, ENABLECHK) VALUES ('ORDER', 'R', '1', 'VOID', '1'), ('ORDER', 'R', '1', 'PAY', '0')");
            var voidBtn = new Button();
            var pay = new Button { Enabled = false };
            var hold = new Button { Enabled = false };

            layout.SetButtonEnable(voidBtn, "VOID");
            layout.SetButtonEnable(pay, "PAY");
            layout.SetButtonEnable(hold, "HOLD");

            Assert.False(voidBtn.Enabled);
            Assert.True(pay.Enabled);
            Assert.False(hold.Enabled);
            layout.SetBusiType("D");
            // The VOID row belongs to business type R, so after switching to D it no longer
            // disables the button.
            layout.SetButtonEnable(pay, "VOID");
            Assert.True(pay.Enabled);
        }

        [Fact]
        public void ButtonNeedsAFreeCodeAndASlotInTheGrid()
        {
            var layout = new BtnLayoutController(2, 1, "ORDER", "D");
            layout.AddBtn("PAY", Placed("Pay", 0, 0), 0, 0);

            // The code PAY is already taken. The next two calls use slot x 2 and y 1, which lie
            // outside the 2 by 1 grid. Assert.Throws requires the exact type Exception.
            Assert.Throws<Exception>(() => layout.AddBtn("PAY", Placed("Pay2", 1, 0), 1, 0));
            Assert.Throws<Exception>(() => layout.AddBtn("HOLD", Placed("Hold", 2, 0), 2, 0));
            Assert.Throws<Exception>(() => layout.AddBtn("HOLD", Placed("Hold", 0, 1), 0, 1));
        }
    }
}
