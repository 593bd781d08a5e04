using System.Windows;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;

namespace ZalnoVex.AnalysisApplication.Viewing
{
    /// <summary>
    /// MagnifyingGlassAdorner shows a magnifier over top of an element.
    /// </summary>
    public class MagnifyingGlassAdorner : Adorner
    {
        #region [Private Fields]

        /// <summary>
        /// Magnifier glass
        /// </summary>
        private MagnifyingGlass m_MagnifierGlass;

        /// <summary>
        /// The current mouse position relative to the adorner
        /// </summary>
        private Point m_CurrentMousePosition;
        #endregion

        #region [Constructor & Methods]

        /// <summary>
        /// Initialize a new instance of the <see cref="MagnifyingGlassAdorner"/> class.
        /// </summary>
        /// <param name="element">The element to be adorned</param>
        /// <param name="magnifierGlass">Magnifier glass</param>
        public MagnifyingGlassAdorner(UIElement element, MagnifyingGlass magnifierGlass) : base(element)
        {
            // InputManager.Current is process-wide, so this subscription keeps the adorner
            // reachable and receiving input until DetachEvents is called.
            InputManager.Current.PostProcessInput += new ProcessInputEventHandler(Current_PostProcessInput);

            this.m_MagnifierGlass = magnifierGlass;
            UpdateViewBox();

            // Registers the glass as the single visual child that VisualChildrenCount and
            // GetVisualChild report.
            this.AddVisualChild(this.m_MagnifierGlass);
        }

        /// <summary>
        /// Gets the number of visual children of the adorner
        /// </summary>
        protected override int VisualChildrenCount
        {
            get
            {
                return 1;
            }
        }

        /// <summary>
        /// Gets the visual child of adorner glass 
        /// </summary>
        /// <param name="index">Visual child index</param>
        /// <returns>Visual for the specified index</returns>
        protected override Visual GetVisualChild(int index)
        {
            return this.m_MagnifierGlass;
        }

        /// <summary>
        /// Detaches the events
        /// </summary>
        public void DetachEvents()
        {
            // A new delegate for the same instance and method compares equal, so this removes the
            // handler added in the constructor.
            InputManager.Current.PostProcessInput -= new ProcessInputEventHandler(Current_PostProcessInput);
        }

        /// <summary>
        /// Measures the override size of magnifier in the adorned element
        /// </summary>
        /// <param name="constraint">sieze constraints of the adorned element</param>
        /// <returns>The size of the magnifier</returns>
        protected override Size MeasureOverride(Size constraint)
        {
            // The glass is measured so it can be arranged, but the adorner reports the base size,
            // not the glass's.
            this.m_MagnifierGlass.Measure(constraint);
            return base.MeasureOverride(constraint);
        }

        /// <summary>
        /// Arrange override function to arranmge the mgnifier in the adorned element
        /// </summary>
        /// <param name="finalSize">Final size of the magnifier</param>
        /// <returns>Final size of the magnifier in the element</returns>
        protected override Size ArrangeOverride(Size finalSize)
        {
            // Bounds are centred on the mouse using the default size, so a glass shrunk at an edge
            // regains full size once it moves inward. Example: with the mouse at X 30 and a
            // default width of 200, left is -70. It is clamped to 0, right is 130, and the shown
            // width is 130.
            double left = this.m_CurrentMousePosition.X - this.m_MagnifierGlass.DefaultWidth / 2;
            double top = this.m_CurrentMousePosition.Y - this.m_MagnifierGlass.DefaultHeight / 2;
            double right = this.m_CurrentMousePosition.X + this.m_MagnifierGlass.DefaultWidth / 2;
            double bottom = this.m_CurrentMousePosition.Y + this.m_MagnifierGlass.DefaultHeight / 2;

            bool reverse = false;

            if (left < 0)
            {
                left = 0;
                reverse = true;
            }

            if (top < 0)
            {
                top = 0;
                reverse = true;
            }

            double width = base.AdornedElement.RenderSize.Width;
            double height = base.AdornedElement.RenderSize.Height;

            // The far edges stop one unit inside the adorned element's render size.
            if (right >= width)
            {
                right = width - 1;
                reverse = true;
            }

            if (bottom >= height)
            {
                bottom = height - 1;
                reverse = true;
            }

            // Clamped to zero when the pointer lies outside the element and the edges cross.
            double displayWidth = (right - left) < 0 ? 0 : right - left;
            double displayHeight = (bottom - top) < 0 ? 0 : bottom - top;

            // Resizing and re-resolving the view box happen only when clipped or when the size
            // differs from the default, not on every move.
            if (reverse)
            {
                this.m_MagnifierGlass.Width = displayWidth;
                this.m_MagnifierGlass.Height = displayHeight;
                this.m_MagnifierGlass.ResolveViewBox();
            }
            else
            {
                if ((this.m_MagnifierGlass.Width != this.m_MagnifierGlass.DefaultWidth) || (this.m_MagnifierGlass.Height != this.m_MagnifierGlass.DefaultHeight))
                {
                    this.m_MagnifierGlass.Width = this.m_MagnifierGlass.DefaultWidth;
                    this.m_MagnifierGlass.Height = this.m_MagnifierGlass.DefaultHeight;
                    this.m_MagnifierGlass.ResolveViewBox();
                }
            }

            this.m_MagnifierGlass.Arrange(new Rect(left, top, displayWidth, displayHeight));

            return base.ArrangeOverride(finalSize);
        }
        #endregion

        #region [Event Handlers & Private Helper Methods]

        /// <summary>
        /// Updates the view box of the magnifier glass
        /// </summary>
        internal void UpdateViewBox()
        {
            Point pt = this.CalculateViewBoxLocation();
            this.m_MagnifierGlass.ViewBox = new Rect(pt, this.m_MagnifierGlass.ViewBox.Size);
        }

        /// <summary>
        /// Process input event handler for arranging the magnifier in the image element
        /// </summary>
        /// <param name="sender">Sender object</param>
        /// <param name="e">ProcessInputEventArgs</param>
        private void Current_PostProcessInput(object sender, ProcessInputEventArgs e)
        {
            if (this.m_MagnifierGlass.IsVisible)
            {
                Point newMousePosition = Mouse.GetPosition(this);

                // no change, do nothing
                if (this.m_CurrentMousePosition == newMousePosition)
                {
                    return;
                }

                this.m_CurrentMousePosition = newMousePosition;

                this.UpdateViewBox();
                this.InvalidateArrange();
            }
        }

        /// <summary>
        /// Calculates the view box location of the image
        /// </summary>
        /// <returns>Point</returns>
        private Point CalculateViewBoxLocation()
        {
            // center the view box on the mouse position
            double x = this.m_CurrentMousePosition.X - this.m_MagnifierGlass.ViewBox.Width * 0.5;

            // Within half the default width of the left edge, x is half the mouse X, so X 40 gives
            // 20. Near the right edge, the centred x shifts by half of (half the default width
            // minus the view box width). With a default of 200 and a view box of 50, it moves 25
            // left.
            if (this.m_CurrentMousePosition.X < this.m_MagnifierGlass.DefaultWidth * 0.5)
            {
                x = this.m_CurrentMousePosition.X * 0.5;
            }
            else if (this.m_CurrentMousePosition.X > base.AdornedElement.RenderSize.Width - this.m_MagnifierGlass.ViewBox.Width)
            {
                x -= 0.5 * (0.5 * this.m_MagnifierGlass.DefaultWidth - this.m_MagnifierGlass.ViewBox.Width);
            }

            double y = this.m_CurrentMousePosition.Y - this.m_MagnifierGlass.ViewBox.Height * 0.5;

            if (this.m_CurrentMousePosition.Y < this.m_MagnifierGlass.DefaultHeight * 0.5)
            {
                y = this.m_CurrentMousePosition.Y * 0.5;
            }
            else if (this.m_CurrentMousePosition.Y > base.AdornedElement.RenderSize.Height - this.m_MagnifierGlass.ViewBox.Height)
            {
                y -= 0.5 * (0.5 * this.m_MagnifierGlass.DefaultHeight - this.m_MagnifierGlass.ViewBox.Height);
            }

            return new Point(x, y);
        }
        #endregion
    }
}
