/*
 * Draws a drop-position marker on an element during drag and drop. The adorner adds itself to the
 * element's adorner layer when constructed. Each render compares the hover point with half the
 * element's height to mark either the top or the bottom edge. It also changes the element's margin
 * to open a 5-unit gap at that edge, and records the chosen half in IsInFirstHalf. Callers set
 * HoverPoint, call Update to redraw, and call Destroy to restore the margin and detach.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;

namespace PSADTPackageWizard
{
    public class DragAdorner : Adorner
    {
        private bool _isInFirstHalf;
        private Point _hoverPoint;
        private AdornerLayer _adornerLayer;
        private Thickness _itemOriginalMargin;

        public Point HoverPoint
        {
            get { return _hoverPoint; }
            set { _hoverPoint = value; }
        }

        public bool IsInFirstHalf
        {
            get { return _isInFirstHalf; }
            set { _isInFirstHalf = value; }
        }
        

        public DragAdorner(UIElement adornedElement) : base(adornedElement)
        {
            // Saved before OnRender starts changing the margin, so ResetAdornedElement can put it
            // back.
            _itemOriginalMargin = (adornedElement as FrameworkElement).Margin;

            this.DragOver += new DragEventHandler(DragAdorner_DragOver);

            _adornerLayer = AdornerLayer.GetAdornerLayer(adornedElement);
            _adornerLayer.Add(this);
        }
        
        public DragAdorner(UIElement adornedElement, Point hoverPoint) : base(adornedElement)
        {
            _itemOriginalMargin = (adornedElement as FrameworkElement).Margin;
            _hoverPoint = hoverPoint;

            this.DragOver += new DragEventHandler(DragAdorner_DragOver);

            _adornerLayer = AdornerLayer.GetAdornerLayer(adornedElement);
            _adornerLayer.Add(this);
        }

        /// <summary>
        /// Marking DragOver handled stops the event from routing further up from the adorner.
        /// </summary>
        private void DragAdorner_DragOver(object sender, DragEventArgs e)
        {
            e.Handled = true;
        }


        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);

            // Example: for an element 40 high, a hover Y of 20 or less counts as the first half
            // and draws the bar above the top edge. A Y of 21 draws it below the bottom edge.
            if (_hoverPoint.Y <= (AdornedElement as FrameworkElement).ActualHeight / 2)
            {
                IsInFirstHalf = true;
                // A transparent strip 5 high covers the gap above the element, and the accent bar
                // 3 high is drawn inside it.
                drawingContext.DrawRectangle(Brushes.Transparent, null, new Rect(0, -5, this.RenderSize.Width, 5));
                drawingContext.DrawRectangle(TryFindResource("AccentColorBrush") as Brush, null, new Rect(0, -4, this.RenderSize.Width, 3));
                (AdornedElement as FrameworkElement).Margin = new Thickness(0, 5, 0, 0);
            }
            else
            {
                IsInFirstHalf = false;
                drawingContext.DrawRectangle(Brushes.Transparent, null, new Rect(0, this.RenderSize.Height, this.RenderSize.Width, 5));
                drawingContext.DrawRectangle(TryFindResource("AccentColorBrush") as Brush, null, new Rect(0, this.RenderSize.Height+1, this.RenderSize.Width, 3));
                (AdornedElement as FrameworkElement).Margin = new Thickness(0, 0, 0, 5);
            }
        }

        public void Update()
        {
            // InvalidateVisual schedules a new OnRender, which recomputes the half and the margin
            // from the current HoverPoint.
            this.InvalidateVisual();
        }

        public void ResetAdornedElement()
        {
            (AdornedElement as FrameworkElement).Margin = _itemOriginalMargin;
        }

        public void Destroy()
        {
            ResetAdornedElement();
            _adornerLayer.Remove(this);
        }
    }
}
