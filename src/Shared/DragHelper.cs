/*
 * Detects the start of a mouse drag on one control by hooking its mouse events. MouseDown records
 * the press point unless a CanDrag handler cancels; MouseMove raises BeginDrag once the left
 * button has moved more than CLIP_SIZE pixels on either axis from that point; MouseUp clears it.
 * Point.Empty marks that no press is being tracked.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;
using Console.Shared;

namespace Console.Shared
{
    // http://www.codeproject.com/KB/cs/DragOverlay.aspx
    // actually, it is not really releived of the Controls' class
    // there is no virtual functions in the Control class for doing
    // what they are doing. Basically cut & paste with some modifications.
    // it is still a neat utility

    public class DragHelper
    {
        private Control _Control;
        private Point _BeginPoint = Point.Empty;

        /// <summary>
        /// Threshold in pixels: from a press at (10,10), a move to (15,10) is not a drag but
        /// (16,10) is.
        /// </summary>
        private const int CLIP_SIZE = 5;

        public DragHelper(Control Control)
        {
            _Control = Control;

            _Control.MouseUp += Control_MouseUp;
            _Control.MouseDown += Control_MouseDown;
            _Control.MouseMove += Control_MouseMove;
        }

        public event CancelEventHandler CanDrag;
        public event CancelEventHandler BeginDrag;

        public Control Control
        {
            get { return _Control; }
        }

        public Point BeginPoint
        {
            get { return _BeginPoint; }
        }

        private void Control_MouseUp(object sender, MouseEventArgs e)
        {
            _BeginPoint = Point.Empty;
        }

        /// <summary>
        /// Any button records the point, but only left-button moves can start a drag.
        /// </summary>
        private void Control_MouseDown(object sender, MouseEventArgs e)
        {
            bool Cancel = false;


            if (CanDrag != null)
            {
                CancelEventArgs Args = new CancelEventArgs(Cancel);

                CanDrag(this, Args);

                Cancel = Args.Cancel;
            }

            if (!Cancel)
            {
                _BeginPoint = new Point(e.X, e.Y);
            }
        }

        private void Control_MouseMove(object sender, MouseEventArgs e)
        {
            if (DragStarted(e))
            {
                bool Cancel = false;


                if (BeginDrag != null)
                {
                    CancelEventArgs Args = new CancelEventArgs(Cancel);

                    BeginDrag(this, Args);

                    Cancel = Args.Cancel;
                }

                // A drag that is not cancelled keeps the press point, so BeginDrag fires again on
                // every later move until the button is released.
                if (Cancel)
                {
                    _BeginPoint = Point.Empty;
                }
            }
        }

        private bool DragStarted(MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left && _BeginPoint != Point.Empty)
            {
                if (Math.Abs(e.X - _BeginPoint.X) > CLIP_SIZE || Math.Abs(e.Y - _BeginPoint.Y) > CLIP_SIZE)
                {
                    return true;
                }
            }

            return false;
        }
    }

   
}
