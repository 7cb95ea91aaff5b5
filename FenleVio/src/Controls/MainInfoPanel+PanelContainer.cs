/*
 * Outer scrolling panel of the info bar that takes header drags. A drop carrying a
 * SubControlHeader whose panel is an InfoControl moves that control to the end of the shared
 * MarketControls order and refreshes the whole bar through the static MainInfoPanel.Instance.
 * Drag-enter allows Move only for that data format.
 */
using System.Windows.Forms;
using FenleVio.Controls;

namespace FenleVio.Controls
{
    public partial class MainInfoPanel
    {
        public class PanelContainer : Panel
        {
            public PanelContainer()
            {
                DoubleBuffered = true;
                AllowDrop = true;
            }

            public new bool VScroll { get { return base.VScroll; } }

            /// <summary>
            /// Drops on empty space outside any control land here, so the dragged control goes
            /// last. DragDropChange is raised with false before the move.
            /// </summary>
            protected override void OnDragDrop(DragEventArgs drgevent)
            {
                if (drgevent.Data.GetDataPresent("FenleVio.Controls.SubControlHeader"))
                {
                    var header = drgevent.Data.GetData("FenleVio.Controls.SubControlHeader") as SubControlHeader;
                    if (header.Panel is InfoControl)
                    {
                        InfoControl.DragDropChange.TriggerEvent(false);
                        var info_control = header.Panel;
                        Instance.LayoutManager.MarketControls.MoveToBottom(info_control as InfoControl);
                        Instance.Refresh();

                    }
                }

                base.OnDragDrop(drgevent);
            }

            protected override void OnDragEnter(DragEventArgs drgevent)
            {
                if (drgevent.Data.GetDataPresent("FenleVio.Controls.SubControlHeader"))
                    drgevent.Effect = DragDropEffects.Move;
                else
                    drgevent.Effect = DragDropEffects.None;
                base.OnDragEnter(drgevent);
            }

            protected override void OnResize(System.EventArgs eventargs)
            {
                base.OnResize(eventargs);
            }
        }
    }
}
