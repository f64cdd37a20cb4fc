namespace RedBlackTreeSimulator
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Shapes;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Windows.Media.Imaging;
    using System.Collections.Generic;
    using System.IO;
    using Microsoft.Win32;

    using RedBlackLib;

    /// <summary>
    /// Interaction logic for Window1.xaml
    /// </summary>
    public partial class Window1 : Window
    {
        /// <summary>
        /// Tree all actions should be done.
        /// </summary>
        private RBTree<int> m_tree = new RBTree<int>();

        /// <summary>
        /// Dictionary that maps every node of the rb-tree to a representative node.
        /// </summary>
        private Dictionary<RBNode<int>, Node> m_nodes = new Dictionary<RBNode<int>, Node>();

        /// <summary>
        /// Scale factor of the tree the user set in the GUI.
        /// </summary>
        private double m_currentScaleFactor = 1.0;

        /// <summary>
        /// The root of the currently selected RBNode-branch.
        /// </summary>
        private RBNode<int> m_currentRoot = null;

        /// <summary>
        /// Position of the mouse when dragging the canvas started.
        /// </summary>
        private Point mouseDragStartPoint;

        /// <summary>
        /// Scroll offsets when dragging the canvas started.
        /// </summary>
        private Point scrollStartOffset;

        /// <summary>
        /// Creates a new tree base.
        /// </summary>
        public Window1()
        {
            InitializeComponent();
            tbInsert.Focus();
        }

        /// <summary>
        /// Paints the complete tree structure onto the canvas.
        /// </summary>
        public void repaintTree()
        {
            // Reset everything
            m_canvas.Children.Clear();
            // m_nodes must be cleared together with the canvas; addNode uses Dictionary.Add and
            // would throw on a node that was already added.
            m_nodes.Clear();

            // Width and height are reset to 1 so an empty tree leaves a tiny canvas instead of the
            // old size.
            m_canvas.Height = 1;
            m_canvas.Width = 1;

            // Is there an alternate root to repaint?
            if (m_currentRoot != null && m_tree.Contains(m_currentRoot.Value))
            {
                // A focused branch is drawn only while its value is still in the tree; otherwise
                // the full tree is drawn again.
                drawTree(m_currentRoot);
            }
            else if (m_tree.Root != null)
            {
                // Repaint from the original root of the tree
                drawTree(m_tree.Root);
            }
        }

        /// <summary>
        /// Draws a given tree structure to the gui.
        /// </summary>
        private void drawTree(RBNode<int> node)
        {
            int columns = 0;
            // Nodes are placed by rank: a node of rank r sits (rootRank - r) * 40 + 10 px from the
            // top, so the root lands at y = 10 and each rank lower is 40 px further down. Example:
            // root rank 3 gives myheight 130, and a rank-1 node gets top 90.
            int myheight = node.Rank * 40 + 10;

            // Draw the nodes
            foreach (RBNode<int> n in node.LWR())
            {
                // In-order (LWR) traversal gives each node its own column, 40 px wide, starting at
                // x = 20, so left-to-right order on screen matches key order.
                addNode(n, myheight - n.Rank * 40, 20 + columns * 40);
                columns++;
            }

            // Draw the lines connecting the nodes
            foreach (Node n in m_nodes.Values)
            {
                // Lines can only be drawn after every node is placed, because each line reads its
                // parent's position from m_nodes.
                addLine(n);
            }

            // Example: 5 nodes give a width of 5 * 40 + 20 = 220.
            m_canvas.Width = columns * 40 + 20;
            m_canvas.Height = myheight - 10;
        }

        /// <summary>
        /// Adds a new visual line to the gui, connecting to nodes.
        /// </summary>
        private void addLine(Node n)
        {
            // we don't connect the root to anything
            if (n.RBNode.Parent != null)
            {
                // if user clicked a subtree, we don't connect it to other nodes 
                if (m_currentRoot != null && m_currentRoot.Equals(n.RBNode))
                    return;

                Line l = new Line();
                l.Stroke = new SolidColorBrush(Colors.Black);
                l.StrokeThickness = 2;
                l.X1 = 0;
                l.Y1 = 0;
                // The line starts at the child's position, and its end point is the offset to the
                // parent's position.
                l.X2 = m_nodes[n.RBNode.Parent].Left - n.Left;
                l.Y2 = m_nodes[n.RBNode.Parent].Top - n.Top;

                // The 10 px shift moves both ends to the node's center.
                Canvas.SetLeft(l, n.Left + 10);
                Canvas.SetTop(l, n.Top + 10);

                // Inserting at index 0 places the lines under the nodes, so they don't paint over
                // the node shapes.
                m_canvas.Children.Insert(0, l);
            }
        }

        /// <summary>
        /// Creates a new visual node.
        /// </summary>
        private void addNode(RBNode<int> node, int top, int left)
        {
            Node ui = new Node(node);
            m_nodes.Add(node, ui);
                        
            // Listen for delete and show branch events
            ui.Delete += new EventHandler(deleteNode);
            ui.ShowBranch += new EventHandler(showBranch);

            // Add ui to canvas
            ui.addToCanvas(m_canvas, top, left);
        }

        /// <summary>
        /// Moves the current unscrolled tree to the history and paints a new one.
        /// </summary>
        /// <param name="actionString">Action to be shown in the history string.</param>
        private void moveToHistory(string actionString)
        {
            // The history canvas keeps only the previous tree; each call throws away the one
            // before it.
            m_canvas2.Children.Clear();
            m_canvas2.Width = m_canvas.Width;
            m_canvas2.Height = m_canvas.Height;

            // store all nodes and remove them from the original canvas
            double currentTop, currentLeft;
            foreach (Node n in m_nodes.Values)
            {
                currentTop = n.Top;
                currentLeft = n.Left;

                // The same Node objects move to the history canvas; moving them means they leave
                // the main canvas before repaintTree rebuilds it.
                n.removeFromCanvas(m_canvas);
                n.addToCanvas(m_canvas2, currentTop, currentLeft);

                // Disable buttons on node so the user can't click on them
                n.Popup.setButtonsEnabled(false);
            }

            // store all lines and remove them from the original canvas
            int i;
            UIElement elem;
            // After the nodes are moved, only the lines are left on the canvas; walking backwards
            // while inserting at 0 keeps their order.
            for (i = m_canvas.Children.Count - 1; i >= 0; i--)
            {
                elem = m_canvas.Children[i];
                
                // Remove element from each canvas by saving it's position on the canvas and readding it on the other
                // weird bug - Canvas.Remove doesn't set position to NaN but to 0
                double top = Canvas.GetTop(elem);
                double left = Canvas.GetLeft(elem);

                m_canvas.Children.Remove(elem);

                Canvas.SetTop(elem, top);
                Canvas.SetLeft(elem, left);

                m_canvas2.Children.Insert(0, elem);
            }

            m_tbHistory.Text = actionString;
        }

        /// <summary>
        /// Saves the current tree to an image.
        /// </summary>
        private void save()
        {
            SaveFileDialog sfd = new SaveFileDialog();
            sfd.Filter = "JPEG Bilddateien |*.jpeg";
            sfd.Title = "Save tree to image";
            sfd.AddExtension = true;
            if (sfd.ShowDialog(this) != true)
                return;
            
            try
            {
                // Create stream to save image
                using (FileStream stream = new FileStream(sfd.FileName, FileMode.Create))
                {
                    // Update canvas size and draw it to a rendertarget
                    m_canvas.Measure(new Size(m_canvas.Width, m_canvas.Height));
                    m_canvas.Arrange(new Rect(0, 0, m_canvas.Width, m_canvas.Height));
                    m_canvas.UpdateLayout();

                    // The pixel size is multiplied by the zoom factor, because LayoutTransform renders the
                    // canvas at the scaled size.
                    RenderTargetBitmap bmp = new RenderTargetBitmap((int)(m_canvas.Width * m_currentScaleFactor), (int)(m_canvas.Height * m_currentScaleFactor), 96, 96, PixelFormats.Pbgra32);
                    bmp.Render(m_canvas);
                    BitmapEncoder encoder = new JpegBitmapEncoder();
                    encoder.Frames.Add(BitmapFrame.Create(bmp));
                    encoder.Save(stream);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Error", MessageBoxButton.OK);
            }

            // Reset canvas to default setting
            repaintTree();
        }

        /// <summary>
        /// Checks if a given string represents an int, a range or a list of int values that may be inserted into the tree.
        /// </summary>
        /// <returns>Array of int values that may be inserted. Null if the string was malformed.</returns>
        private int[] validate(string s)
        {
            try
            {
                int[] ints;
                // Text is read from tbInsert instead of the parameter s in every branch except the
                // last.
                if (tbInsert.Text.StartsWith("^"))
                {
                    // "^N" inserts N random values below max(1000, N*100); for example "^5000"
                    // draws from [0, 500000).
                    string randomInput = tbInsert.Text.Substring(1);
                    Random r = new Random();
                    if (randomInput.Contains(":"))
                    {
                        // "^N:a-b" inserts N random values from [a, b). The range must be larger
                        // than N, or an ArgumentException is thrown and caught, and the method
                        // returns null.
                        string[] strings = randomInput.Split(':');
                        int amount;
                        int start;
                        int end;
                        amount = int.Parse(strings[0]);
                        strings = strings[1].Split('-');
                        start = int.Parse(strings[0]);
                        end = int.Parse(strings[1]);
                        if ((end - start) <= amount) 
                        {
                            throw new ArgumentException();
                        }
                        ints = new int[amount];
                        for (int i = 0; i < amount; i++)
                        {
                            // Random.Next excludes the upper bound, so b is never produced, and
                            // duplicates are possible.
                            ints[i] = r.Next(start, end);                            
                        }
                    }
                    else
                    {
                        int amount = int.Parse(randomInput);
                        int max = (amount > 1000) ? amount * 100 : 1000;
                        ints = new int[amount];
                        for (int i = 0; i < amount; i++)
                        {
                            ints[i] = r.Next(max);
                        }
                    }
                }
                else if (tbInsert.Text.Contains("-"))
                {
                    // It's a range
                    string[] bounds = tbInsert.Text.Split('-');
                    int start = int.Parse(bounds[0]);
                    int end = int.Parse(bounds[1]);

                    // "a-b" is inclusive: "3-6" gives 3,4,5,6. A leading minus sign also lands
                    // here and fails to parse, so negative numbers can't be entered. When b < a
                    // the length is negative and the method returns null.
                    ints = new int[end - start + 1];
                    for (int i = 0; i < end - start + 1; i++)
                    {
                        ints[i] = start + i;
                    }
                }
                else if (tbInsert.Text.Contains(","))
                {
                    // It's a list of numbers
                    string[] strings = tbInsert.Text.Split(',');
                    ints = new int[strings.Length];
                    for (int i = 0; i < strings.Length; i++)
                    {
                        ints[i] = int.Parse(strings[i]);
                    }
                }
                else
                {
                    // Else, it's a single number
                    ints = new int[1];
                    ints[0] = int.Parse(s);
                }

                return ints;
            }
            catch (Exception)
            {
                // Any parse or size failure returns null, and callers color the input red.
                return null;
            }
        }

        /// <summary>
        /// Inserts a number or a range to the tree.
        /// </summary>
        /// <param name="numbers">Numbers to insert.</param>
        private void insert(int[] numbers)
        {
            // Counters are reset once per batch, so the stats cover the whole batch.
            RBNodeStats.RestartCounting();
            foreach(int i in numbers)
            {
                m_tree.Insert(i);
            }        
        }

        /// <summary>
        /// Deletes a number or a range of numbers from the tree.
        /// </summary>
        private void delete(string s)
        {
            int[] ints = validate(s);

            if(ints != null)
            {
                moveToHistory("Delete: " + tbInsert.Text);
                delete(ints);
                m_tbStats.Text = "Rotations: " + RBNodeStats.RotationCount + " (Double Rotations: " + RBNodeStats.DoubleRotationCount + ") , Rank Changes: " + RBNodeStats.RankChangeCount;

                repaintTree();
                tbInsert.Text = "";
                tbInsert.Foreground = new SolidColorBrush(Colors.Black);
                tbInsert.Focus();
            }
            else
            {
                tbInsert.Foreground = new SolidColorBrush(Colors.Red);
            }
        }
        
        /// <summary>
        /// Deletes a number or a range of numbers from the tree.
        /// </summary>
        private void delete(int[] numbers)
        {
            RBNodeStats.RestartCounting();
            foreach (int i in numbers)
            {                
                m_tree.Remove(i);
                
                // Reset m_currentRoot, if the current root gets deleted
                if (m_currentRoot != null && m_currentRoot.Value == i)
                    m_currentRoot = null;
            }
        }

        /// <summary>
        /// Loads a new tree structure from an xml file.
        /// </summary>
        /// <param name="fileName">Filename to find the xml file path.</param>
        private void loadFromFile(string fileName)
        {
            try
            {
                using (FileStream f = new FileStream(fileName, FileMode.Open))
                {
                    // The tree is replaced only after Deserialize succeeds; on failure the old
                    // tree remains and the error message is shown.
                    m_tree = RBTree<int>.Deserialize(f);
                    // A branch focused in the old tree is dropped, so the loaded tree is drawn whole.
                    m_currentRoot = null;
                }
                repaintTree();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Error", MessageBoxButton.OK);
            }
        }

        /// <summary>
        /// Edit from the insert button - checks the validity of the tbInsert-Input before trying to insert something.
        /// </summary>
        private void btnInsert_Click(object sender, RoutedEventArgs e)
        {
            int[] ints = validate(tbInsert.Text);

            if (ints != null)
            {
                moveToHistory("Insert: " + tbInsert.Text);
                insert(ints);
                m_tbStats.Text = "Rotations: " + RBNodeStats.RotationCount + " (Double Rotations: " + RBNodeStats.DoubleRotationCount + ") , Rank Changes: " + RBNodeStats.RankChangeCount;

                repaintTree();
                tbInsert.Text = "";
                tbInsert.Foreground = new SolidColorBrush(Colors.Black);
                tbInsert.Focus();
            }
            else
            {
                tbInsert.Foreground = new SolidColorBrush(Colors.Red);
            }
        }

        /// <summary>
        /// GUI action, if the delete button is clicked.
        /// </summary>
        private void btnDelete_Click(object sender, RoutedEventArgs e)
        {
            delete(tbInsert.Text);
        }

        /// <summary>
        /// GUI action, if the slider is beeing dragged by the user - it will alter the scale factor of the canvasses.
        /// </summary>
        private void slider1_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (m_canvas != null)
            {
                m_currentScaleFactor = slider1.Value;
                this.m_canvas.LayoutTransform = new ScaleTransform(m_currentScaleFactor, m_currentScaleFactor);
                this.m_canvas2.LayoutTransform = new ScaleTransform(m_currentScaleFactor, m_currentScaleFactor);
            }
        }

        /// <summary>
        /// Deletes a node from the canvas and the tree structure.
        /// </summary>
        private void deleteNode(object sender, EventArgs e)
        {
            int i = ((Node) sender).RBNode.Value;
            moveToHistory("Delete: " + i);
            delete(new int[] { i });
            m_tbStats.Text = "Rotations: " + RBNodeStats.RotationCount + " (Double Rotations: " + RBNodeStats.DoubleRotationCount + ") , Rank Changes: " + RBNodeStats.RankChangeCount;

            repaintTree();     
        }

        /// <summary>
        /// Sets the current displayed root to the node, whose ShowBranch-Button got called..
        /// </summary>
        private void showBranch(object sender, EventArgs e)
        {
            int i = ((Node)sender).RBNode.Value;

            // The focus is looked up again by value in the live tree, which gives the RBNode
            // object as it is now.
            m_currentRoot = m_tree.Root.Contains(i);
            repaintTree();
        }

        /// <summary>
        /// GUI action, if the ShowRoot button is clicked - changes the displayed tree back to the full tree.
        /// </summary>
        private void btnShowRoot_Click(object sender, RoutedEventArgs e)
        {
            m_currentRoot = null;
            repaintTree();

            if(m_tree.Root!=null)
                m_nodes[m_tree.Root].hoverEffect();
        }

        /// <summary>
        /// GUI event, if the drop button is clicked.
        /// </summary>
        private void btnDrop_Click(object sender, RoutedEventArgs e)
        {
            m_tree = new RBTree<int>();
            // Dropping the tree also empties the history.
            m_canvas2.Children.Clear();
            this.m_currentRoot = null;
            repaintTree();
        }

        /// <summary>
        /// GUI event, if the search-button is clicked - highlights the searched node, if the input is an int.
        /// </summary>
        private void btnFind_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                foreach (Node n in m_nodes.Values)
                {
                    // Parse runs inside the loop, so empty input is never parsed, and with no
                    // nodes it throws nothing.
                    if (n.RBNode.Value == Int32.Parse(tbInsert.Text))
                    {
                        n.PolygonDraw.BringIntoView();
                        n.hoverEffect();
                        break;
                    }
                }
            }
            catch (FormatException)
            {
                // input wasn't an int
            }
            catch (OverflowException)
            {
                // input is beyond the int range
            }
        }

        private void m_cbShowHistory_Checked(object sender, RoutedEventArgs e)
        {
            m_baseGrid.RowDefinitions[1].Height = new GridLength(1, GridUnitType.Star);
        }

        private void m_cbShowHistory_Unchecked(object sender, RoutedEventArgs e)
        {
            m_baseGrid.RowDefinitions[1].Height = new GridLength(0);
        }

        /// <summary>
        /// GUI event, if the save button is clicked.
        /// </summary>
        private void m_btnSave_Click(object sender, RoutedEventArgs e)
        {            
            Microsoft.Win32.SaveFileDialog sfd = new Microsoft.Win32.SaveFileDialog();
            sfd.DefaultExt = "xml";
            sfd.Filter = "XML-Dateien |*.xml";
            sfd.Title = "Save tree";
            if (sfd.ShowDialog(this) == true)
            {
                try
                {
                    // Save tree to xml file (in stream)
                    using (FileStream s = new FileStream(sfd.FileName, FileMode.Create))
                    {
                        m_tree.Serialize(s);
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message, "Error", MessageBoxButton.OK);
                }
            }            
        }

        /// <summary>
        /// GUI event, if the load button is clicked.
        /// </summary>
        private void m_btnLoad_Click(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.OpenFileDialog ofd = new Microsoft.Win32.OpenFileDialog();
            ofd.DefaultExt = "xml";
            ofd.Filter = "XML-Dateien |*.xml";
            ofd.Title = "Load tree";
            if (ofd.ShowDialog(this) == true)
            {
                loadFromFile(ofd.FileName);
            }            
        }

        /// <summary>
        /// GUI event, if the save image button is clicked.
        /// </summary>
        private void m_btnSaveImage_Click(object sender, RoutedEventArgs e)
        {
            save();
        }

        /// <summary>
        /// Called when the program starts.
        /// If a startup parameter exists, try loading the file that argument defines as an xml path.
        /// </summary>
        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);

            // Checks if there are startup parameters attached
            string[] args = System.Environment.GetCommandLineArgs();

            // If the user attached a file while starting the programm, it tries to load the xml file defined
            if(args.Length>=2)
                loadFromFile(args[1]);
        }

        /// <summary>
        /// GUI event, if the mouse wheel is beeing used - allows zooming in and out of the tree.
        /// </summary>
        private void Window_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            // Each notch changes zoom by one SmallChange; the Slider keeps the value within 0.1 to
            // 3.
            if (e.Delta > 0)
                slider1.Value += slider1.SmallChange;
            else
                slider1.Value -= slider1.SmallChange;
        }

        /// <summary>
        /// Handles the PreviewMouseWheel event.  We do this
        /// so that the event doesn't get lost if the event
        /// started on one of the nested scroll viewers.
        /// </summary>
        private void m_scrollViewer_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (sender is ScrollViewer && !e.Handled)
            {
                // The event is marked handled and raised again on the parent, so the ScrollViewer
                // doesn't scroll and the window's zoom handler gets it instead.
                e.Handled = true;
                var e2 = new MouseWheelEventArgs(e.MouseDevice, e.Timestamp, e.Delta);
                e2.RoutedEvent = MouseWheelEvent;
                e2.Source = sender;
                var parent = ((Control)sender).Parent as UIElement;
                parent.RaiseEvent(e2);
            }
        }

        /// <summary>
        /// Scroll the canvas if this window has the mouse down on one
        /// of the scroll viewers.
        /// </summary>
        protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            // start dragging if the mouse button is on any of our scroll viewers
            Point p = e.GetPosition(m_scrollViewer);
            // The viewport check leaves out the scrollbars, so dragging a scrollbar still works
            // normally.
            if (m_scrollViewer.IsMouseOver &&
                p.Y < m_scrollViewer.ViewportHeight && p.X < m_scrollViewer.ViewportWidth)
            {
                this.mouseDragStartPoint = e.GetPosition(this);
                this.scrollStartOffset.X = this.m_scrollViewer.HorizontalOffset;
                this.scrollStartOffset.Y = this.m_scrollViewer.VerticalOffset;

                this.Cursor = (m_scrollViewer.ExtentWidth > m_scrollViewer.ViewportWidth ||
                    m_scrollViewer.ExtentHeight > m_scrollViewer.ViewportHeight) ?
                    Cursors.ScrollAll : Cursors.Arrow;

                // Capturing the mouse keeps drag moves coming even when the cursor leaves the
                // viewer.
                this.CaptureMouse();
            }

            base.OnPreviewMouseLeftButtonDown(e);
        }

        /// <summary>
        /// Scroll the canvas if this window has the mouse captured.
        /// </summary>
        protected override void OnPreviewMouseMove(MouseEventArgs e)
        {
            if (this.IsMouseCaptured)
            {
                Point currentPosition = e.GetPosition(this);

                // Both branches work out to start minus current, so dragging right scrolls left,
                // as if the content were grabbed.
                Point delta = new Point(
                    (currentPosition.X > this.mouseDragStartPoint.X) ?
                    -(currentPosition.X - this.mouseDragStartPoint.X) :
                    (this.mouseDragStartPoint.X - currentPosition.X),

                    (currentPosition.Y > this.mouseDragStartPoint.Y) ?
                    -(currentPosition.Y - this.mouseDragStartPoint.Y) :
                    (this.mouseDragStartPoint.Y - currentPosition.Y));

                m_scrollViewer.ScrollToHorizontalOffset(this.scrollStartOffset.X + delta.X);
                m_scrollViewer.ScrollToVerticalOffset(this.scrollStartOffset.Y + delta.Y);
                // The history viewer gets the same offsets, so both trees pan together.
                m_scrollViewer2.ScrollToHorizontalOffset(this.scrollStartOffset.X + delta.X);
                m_scrollViewer2.ScrollToVerticalOffset(this.scrollStartOffset.Y + delta.Y);
            }

            base.OnPreviewMouseMove(e);
        }

        /// <summary>
        /// Release the mouse if this window has the mouse captured.
        /// </summary>
        protected override void OnPreviewMouseUp(MouseButtonEventArgs e)
        {
            if (this.IsMouseCaptured)
            {
                this.Cursor = Cursors.Arrow;
                this.ReleaseMouseCapture();
            }

            base.OnPreviewMouseUp(e);
        }

        /// <summary>
        /// Scrolls the history tree to be scrolled right if the normal one is scrolled right.
        /// </summary>
        private void m_scrollViewer_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            // The main viewer's offsets are copied to the history viewer, the same values the drag
            // sets, so both trees stay at the same place.
            m_scrollViewer2.ScrollToHorizontalOffset(e.HorizontalOffset);
            m_scrollViewer2.ScrollToVerticalOffset(e.VerticalOffset);
        }
    }
}
