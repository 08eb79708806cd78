using System;

namespace J_Desktop
{
    /// <summary>
    /// The text clipboard in the form the text box menu calls it, handed on to the Windows Forms
    /// clipboard.
    /// </summary>
    public class Clipboard
    {
        public static void SetData(string strText)
        {
            System.Windows.Forms.Clipboard.SetText(strText);
        }

        public static string GetData()
        {
            return System.Windows.Forms.Clipboard.GetText();
        }

        public static bool IsDataAvailable
        {
            get
            {
                return System.Windows.Forms.Clipboard.ContainsText();
            }
        }
    }
}
