using GuiDB;
using System;
using System.Collections.Generic;

namespace EBCore
{
    /// <summary>
    /// The program's database as the 3D view sees it: the project, the user's selection and the
    /// state shared with the other views.
    /// </summary>
    public class EBDB
    {
        public GuiProject GProject;
        public List<DbElement> EleUserSels;
        public bool IfCtrlDown = false;
        public bool IfShiftDown = false;
        public string RenderState = "";
        /// <summary>
        /// The largest selection whose connection points are shown.
        /// </summary>
        public int CPtShowLimit = 20;
        public View2D ActivView2D;

        /// <summary>
        /// Raised by UIReDrawAll, so that the program's views redraw.
        /// </summary>
        public event Action<bool> UIReDraw;

        public EBDB()
        {
            GProject = new GuiProject();
            EleUserSels = new List<DbElement> { };
        }

        public void UIReDrawAll(bool ifReDraw)
        {
            UIReDraw?.Invoke(ifReDraw);
        }

        /// <summary>
        /// Unmarks every element of eles, then empties the list.
        /// </summary>
        public void UnSignUserSel(List<DbElement> eles)
        {
            foreach (DbElement ele in eles)
            {
                ele.IfBeSel = false;
            }
            eles.Clear();
        }
    }
}
