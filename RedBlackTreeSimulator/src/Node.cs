using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Shapes;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using RedBlackLib;
using System.Windows.Media;

namespace RedBlackTreeSimulator
{
    /// <summary>
    /// The node class that is linked to the binary tree.
    /// It draws the shape to the canvas and contains the values that
    /// the simulator needs to animate the red black tree.
    /// </summary>
    public class Node
    {
        RBNode<int> m_node;
        /// <summary>
        /// The underlying binary tree node.
        /// </summary>
        public RBNode<int> RBNode
        {
            get { return m_node; }
        }


        Polygon m_polygon = new Polygon();
        /// <summary>
        /// The polygon the node draws on.
        /// </summary>
        public Polygon PolygonDraw
        {
            get { return m_polygon; }
        }

        /// <summary>
        /// The y value the node is drawn on the canvas.
        /// </summary>
        public double Top
        {
            get { return Canvas.GetTop(m_polygon); }
            set { Canvas.SetTop(m_polygon, value); }
        }

        /// <summary>
        /// The x value the node is drawn on the canvas.
        /// </summary>
        public double Left
        {
            get { return Canvas.GetLeft(m_polygon); }
            set { Canvas.SetLeft(m_polygon, value); }
        }

        Canvas m_canvas;

        /// <summary>
        /// Constructor for the node class taking in the associated binary tree node as a parameter.
        /// </summary>
        /// <param name="node">The binary tree node connected to this node</param>
        public Node(RBNode<int> node)
        {
            m_node = node;

            // Loads the resource dictionary before the style and "NodeContent" lookups below,
            // which rely on it.
            m_polygon.Resources.Source = new Uri("NodeResources.xaml", UriKind.Relative);
            m_polygon.Style = (Style)m_polygon.Resources["PolygonStyle"];

            // Sets the text once at construction from the value; later changes to the value don't
            // appear.
            setNodeText(node.Value.ToString());
            setNodeColor();

            Popup = new NodePopup(this);
            Popup.DeleteClicked += (s, e) => { delete(); };
            Popup.ShowBranchClicked += (s, e) => { showBranch(); };
        }

        /// <summary>
        /// Call this to add this node to the canvas at the x and y values.
        /// </summary>
        public void addToCanvas(Canvas c, double top, double left)
        {
            m_canvas = c;
            Canvas.SetTop(m_polygon, top);
            Canvas.SetLeft(m_polygon, left);
            c.Children.Add(m_polygon);
        }

        /// <summary>
        /// Call this to remove this node from a specific canvas.
        /// </summary>
        public void removeFromCanvas(Canvas c)
        {
            // Removal is only allowed from the canvas given to addToCanvas; a null or different
            // canvas throws, and a second removal throws too, because m_canvas has been cleared.
            if (c != null && c.Equals(m_canvas))
            {
                c.Children.Remove(m_polygon);
                m_canvas = null;
            }
            else
            {
                throw new ArgumentException("Node has not yet been added to this canvas");
            }
        }

        /// <summary>
        /// The node's customized pop up menu.
        /// </summary>
        public NodePopup Popup { get; protected set; }

        /// <summary>
        /// This event triggers when the node's delete button on the pop up is clicked.
        /// </summary>
        public event EventHandler Delete;

        /// <summary>
        /// This event triggers when the node's show branch button on the pop up is clicked.
        /// </summary>
        public event EventHandler ShowBranch;

        private void setNodeText(string s)
        {
            TextBlock txt = (TextBlock)m_polygon.Resources["NodeContent"];
            txt.Text = s;
        }

        private void setNodeColor()
        {
            Color c = (m_node.GetColor() == RBColor.Red) ? Colors.Red : Colors.LightGray;
            // The root colour replaces the red or gray chosen above.
            if(m_node.IsRoot())
            {
                c = Colors.LightCyan;
            }
            setNodeColor(c);
        }

        private void setNodeColor(Color c)
        {
            // Reuses the gradient brush from the "NodeContent" style resource and overwrites its
            // stops in place; it must hold at least three stops, stop 1 taking the base colour and
            // stop 2 a darker shade.
            LinearGradientBrush brush = (LinearGradientBrush)((TextBlock)m_polygon.Resources["NodeContent"]).Background;
            brush.GradientStops[1].Color = c;

            Color c2 = System.Windows.Media.Color.FromRgb(c.R,c.G,c.B);
            // Each channel above 150 drops by 150, anything else becomes 30. For LightCyan
            // (224,255,255) that gives (74,105,105); for Red (255,0,0) it gives (105,30,30).
            c2.R = (byte)((c2.R > 150) ? c.R - 150 : 30);
            c2.G = (byte)((c2.G > 150) ? c.G - 150 : 30);
            c2.B = (byte)((c2.B > 150) ? c.B - 150 : 30);

            brush.GradientStops[2].Color = c2;
        }

        void delete()
        {
            if (Delete != null)
            {
                Delete(this, new EventArgs());
            }
        }

        void showBranch()
        {
            if (ShowBranch != null)
            {
                ShowBranch(this, new EventArgs());
            }
        }

        public void hoverEffect()
        {
            // Draws a 21x21 copy of the polygon on top of it; the scale centre (10,10) sits at the
            // middle of the copy.
            Rectangle rect = new Rectangle()
            {
                Fill = new VisualBrush(m_polygon),
                Width = 21,
                Height = 21,
                Opacity = 1,
                RenderTransform = new ScaleTransform(1, 1, 10, 10)
            };
            Canvas.SetTop(rect, Top);
            Canvas.SetLeft(rect, Left);
            // Fails if addToCanvas hasn't been called or removeFromCanvas has since cleared the
            // canvas.
            m_canvas.Children.Add(rect);

            // The one grow animation drives both ScaleX and ScaleY, so the copy stays square while
            // it grows eightfold about its centre and fades out over the same 600 ms.
            DoubleAnimation grow = new DoubleAnimation(1, 8, new Duration(TimeSpan.FromMilliseconds(600)));
            DoubleAnimation fade = new DoubleAnimation(1, 0, new Duration(TimeSpan.FromMilliseconds(600)));
            // Takes the copy back off whatever canvas holds it once the animation ends, so repeated
            // hovers don't leave rectangles behind, even if the node has moved or left its canvas.
            grow.Completed += (sender, e) => { Panel p = rect.Parent as Panel; if (p != null) p.Children.Remove(rect); };

            rect.RenderTransform.BeginAnimation(ScaleTransform.ScaleXProperty, grow);
            rect.RenderTransform.BeginAnimation(ScaleTransform.ScaleYProperty, grow);
            rect.BeginAnimation(Rectangle.OpacityProperty, fade);
        }
            


    }
}
