/*
 * Defines event data that carries a single Color, and a Windows Forms designer that keeps the
 * control selectable and movable on the design surface but removes all of its resize handles.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace CaltaLor.ScreenCapture
{
  public class ColorChangedEventArgs : EventArgs
  {
    private Color color;
    
    public Color Color
    {
      get { return color; }
    }

    public ColorChangedEventArgs(Color clr)
    {
      color = clr;
    }
  }

  public class ColorBoxDesginer : System.Windows.Forms.Design.ControlDesigner
  {
    public override System.Windows.Forms.Design.SelectionRules SelectionRules
    {
      get
      {
        // Clearing every AllSizeable flag leaves move and visibility rules intact while no edge or
        // corner can be dragged.
        return base.SelectionRules & ~System.Windows.Forms.Design.SelectionRules.AllSizeable;
      }
    }
  }
}
