using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Timers;

namespace RedBlackTreeSimulator
{
    /// <summary>
    /// Interaction logic for NodePopup.xaml
    /// </summary>
    public partial class NodePopup : Popup
    {
        /// <summary>
        /// Delegate used to close this popup on the UI thread.
        /// </summary>
        private delegate void CloseDelegate();

        /// <summary>
        /// Timer after which this popup closes.
        /// </summary>
        System.Timers.Timer m_timer = new System.Timers.Timer(500);

        /// <summary>
        /// Node this popup represents. Holds all the relevant informations.
        /// </summary>
        private Node m_node;

        /// <summary>
        /// Static event that will be fired to close all othr popups in the sytem.
        /// </summary>
        private static event EventHandler CloseAll;

        /// <summary>
        /// Event that will be fired when the "Delete" button is clicked.
        /// </summary>
        private EventHandler DeleteHandler;

        /// <summary>
        /// Event that will be fired when the "Show Branch" button is clicked.
        /// </summary>
        private EventHandler ShowBranchHandler;

        /// <summary>
        /// Creates a new popup object.
        /// </summary>
        /// <param name="node">Node this popup represents.</param>
        public NodePopup(Node node)
        {
            // Named parts from the XAML exist only after this call, so it must run before the text
            // blocks and buttons are touched.
            InitializeComponent();
            m_node = node;

            // Set the information to display
            m_tbRank.Text = "" + node.RBNode.Rank;
            m_tbValue.Text = "" + node.RBNode.Value;
            // Leaf children are shown as "Leaf" rather than their value, so the popup never reads
            // Value from a leaf.
            m_tbLeft.Text = node.RBNode.Left.IsLeaf() ? "Leaf" : "" + node.RBNode.Left.Value;
            m_tbRight.Text = node.RBNode.Right.IsLeaf() ? "Leaf" : "" + node.RBNode.Right.Value;

            // Sets the color of the node color description to the color of the node
            ((SolidColorBrush)Resources["FontColor"]).Color = (node.RBNode.GetColor() == RedBlackLib.RBColor.Red) ? Colors.Red : Colors.Black;
            
            // That establishes the needed connections between the containing node and the PopupMenu.

            PlacementTarget = node.PolygonDraw;
            // Listen for the cursors leaving the node
            node.PolygonDraw.MouseLeave += (sender, e) => { m_timer.Start(); };

            // The timer is needed to close the popup menu after a given time - otherwise it will stay open until the next clicked event happens
            m_timer.Elapsed += new System.Timers.ElapsedEventHandler(m_timer_Elapsed);

            // This action will be taken when some other popup menu decides to close all other Popups
            EventHandler closeHandler = (sender, e) => 
                        { 
                            // Every open popup is subscribed to the static CloseAll, so one call
                            // reaches all of them; stopping the timer first keeps a pending tick
                            // from closing it again later.
                            m_timer.Stop();
                            IsOpen = false; 
                        };
            // Subscribing only while open keeps the static event from holding closed popups alive.
            Opened += (sender, e) => { CloseAll += closeHandler; };
            Closed += (sender, e) => { CloseAll -= closeHandler; };

            // When the cursor enters the node, all other popup menus will instantly close
            node.PolygonDraw.MouseEnter += (sender, e) =>
            {
                // Closing all others before opening this one keeps at most one popup open at a
                // time; if this popup is open too, it is closed and then reopened here.
                m_timer.Stop();
                CloseAllPopups();
                this.IsOpen = true;
            };
        }

        /// <summary>
        /// Closes all popup menus in the entire system.
        /// </summary>
        public static void CloseAllPopups()
        {
            // The static event is null while no popup is open.
            if (CloseAll != null)
            {
                CloseAll(null, new EventArgs());
            }
        }

        /// <summary>
        /// Sets the Enabled-Property of all buttons on this popup menu.
        /// </summary>
        /// <param name="b">Value of the Enabled-Propert for the buttons.</param>
        public void setButtonsEnabled(bool b)
        {
            m_btnDelete.IsEnabled = b;
            m_btnShowBranch.IsEnabled = b;
        }

        /// <summary>
        /// Event that will be fired when the "Delete" button is clicked.
        /// </summary>
        public event EventHandler DeleteClicked
        {
            add
            {
                DeleteHandler += value;
            }
            remove
            {
                DeleteHandler -= value;
            }
        }

        /// <summary>
        /// Event that will be fired when the "Show Branch" button of this node is clicked.
        /// </summary>
        public event EventHandler ShowBranchClicked
        {
            add
            {
                ShowBranchHandler += value;
            }
            remove
            {
                ShowBranchHandler -= value;
            }
        }

        /// <summary>
        /// GUI action, if the delete button is clicked.
        /// </summary>
        private void m_btnDelete_Click(object sender, RoutedEventArgs e)
        {
            if (DeleteHandler != null)
            {
                // The popup closes after the handler runs, even when no one is subscribed.
                DeleteHandler(this, new EventArgs());
            }
            IsOpen = false;
        }

        /// <summary>
        /// GUI action, if the show branch button of this popup is clicked.
        /// </summary>
        private void m_btnShowBranch_Click(object sender, RoutedEventArgs e)
        {
            if (ShowBranchHandler != null)
            {
                ShowBranchHandler(this, new EventArgs());
            }
            this.IsOpen = false;
        }

        /// <summary>
        /// Let the timer start so this popup will close after a while.
        /// </summary>
        private void Popup_MouseLeave(object sender, MouseEventArgs e)
        {
            // Leaving the popup or its node starts the same 500 ms countdown; re-entering either
            // one stops it, so moving between node and popup keeps it open.
            m_timer.Start();
        }

        /// <summary>
        /// Stops the timer so this popup doesn't close.
        /// </summary>
        private void Popup_MouseEnter(object sender, MouseEventArgs e)
        {
            m_timer.Stop();
        }

        /// <summary>
        /// Closes this popup after the timer has elapsed.
        /// </summary>
        void m_timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // System.Timers.Timer raises Elapsed on a thread-pool thread, so IsOpen must be set
            // through the Dispatcher; the timer is stopped afterwards so it doesn't fire again
            // every 500 ms.
            Dispatcher.Invoke(new CloseDelegate(CloseMe), null);
            m_timer.Stop();            
        }

        private void CloseMe()
        {
            IsOpen = false;
        }
    }
}
