using System.Windows.Forms;

namespace ZENMETOR.Util
{
    /// <summary>The base of the point-of-sale program's screens; OrdCommon keeps the screen it serves (MyForm).</summary>
    public class POSForm : Form
    {
    }
}
