/*
 * Panel that can cover its contents with a fill-docked label. Setting Message to a non-empty
 * string shows the label with that text, and an empty string hides it. When the panel gets focus,
 * it passes focus to its first visible child control.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

namespace GARRETRA.EG.JalraLin
{
   public class DockingPanel : System.Windows.Forms.Panel
   {
      private string msg = string.Empty;

      private System.Windows.Forms.Label msgLabel = null;

      public DockingPanel()
      {
         this.msgLabel = new System.Windows.Forms.Label();
         this.msgLabel.BackColor = SystemColors.Window;
         this.msgLabel.Dock = DockStyle.Fill;
         this.msgLabel.Visible = false;
         this.Controls.Add(this.msgLabel);
      }

      public string Message
      { 
         get
         {
            return this.msg;
         } 
         set 
         {
            this.msg = value;
            // A null value is not equal to Empty, so it leaves the label visible.
            if (msg == string.Empty)
            {
               this.msgLabel.Visible = false;
            }
            else
            {
               this.msgLabel.Visible = true;
            }
            this.msgLabel.Text = this.msg;
         }
      }

      protected override void OnGotFocus(EventArgs e)
      {
         base.OnGotFocus(e);
         foreach (Control c in this.Controls)
         {
            if (c.Visible)
            {
               c.Focus();
               break;
            }
         }
      }
   }
}
