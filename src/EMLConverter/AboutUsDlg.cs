using System;

using AppKit;
using Foundation;

namespace EMLConverter
{
    /// <summary>
    /// The About dialog: the product name of the running edition and its version.
    /// </summary>
    [Register("AboutUsDlg")]
    public class AboutUsDlg : NSViewController
    {
        public NSViewController Presentor { get; set; }

        public AboutUsDlg(IntPtr handle) : base(handle)
        {
        }

        [Outlet]
        NSTextField ProductNameText { get; set; }

        [Outlet]
        NSTextField VersionText { get; set; }

        public override void ViewDidLoad()
        {
            base.ViewDidLoad();
            try
            {
                // The product name follows the edition in strProdTypeG, and any value other than
                // the two shown gets the demo name.
                if (ConstantsDll.strProdTypeG == ConstantsDll.ThreeSix)
                {
                    ProductNameText.StringValue = ConstantsDll.PRO_PRODUCTNAME;
                }
                else if (ConstantsDll.strProdTypeG == ConstantsDll.ThreeFive)
                {
                    ProductNameText.StringValue = ConstantsDll.STANDARD_PRODUCTNAME;
                }
                else
                {
                    ProductNameText.StringValue = ConstantsDll.PRODUCTNAMEDEMO;
                }
                VersionText.StringValue = "Version " + ConstantsDll.VERSION;
            }
            catch (Exception es)
            {
                string strError = string.Format("{0} exception caught", es);
                Log.WriteErrorLog(" " + strError + " in AUD.ViewDidLoad func");
            }
        }

        [Action("OkClick:")]
        void OkClick(NSObject sender)
        {
            // Presentor has to be set by whoever presents this dialog, because it is what closes
            // it.
            Presentor.DismissViewController(this);
        }
    }
}
