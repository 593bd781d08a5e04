using System.Windows;
using System.Windows.Documents;

namespace ZalnoVex.AnalysisApplication.Viewing
{
    /// <summary>
    /// Puts a <see cref="MagnifyingGlass"/> over an element, in a <see cref="MagnifyingGlassAdorner"/>
    /// of the element's adorner layer, and takes it away again.
    /// </summary>
    public class MagnifyingGlassController
    {
        #region Fields
        /// <summary>
        /// The controller of an element, kept on the element.
        /// </summary>
        private static readonly DependencyProperty ControllerProperty = DependencyProperty.RegisterAttached(
            "Controller", typeof(MagnifyingGlassController), typeof(MagnifyingGlassController));

        private UIElement m_Element;
        private MagnifyingGlassAdorner m_Adorner;
        #endregion

        #region Constructor
        private MagnifyingGlassController(UIElement element, MagnifyingGlass glass)
        {
            this.m_Element = element;
            glass.MagnifiedElement = element;
            glass.ResolveViewBox();
            this.m_Adorner = new MagnifyingGlassAdorner(element, glass);
            AdornerLayer.GetAdornerLayer(element)?.Add(this.m_Adorner);
        }
        #endregion

        #region Methods
        /// <summary>
        /// Puts <paramref name="glass"/> over <paramref name="element"/>, in place of a glass it
        /// had.
        /// </summary>
        public static void SetMagnifier(UIElement element, MagnifyingGlass glass)
        {
            GetController(element)?.Clear();
            element.SetValue(ControllerProperty, new MagnifyingGlassController(element, glass));
        }

        /// <summary>
        /// The controller of the element's glass, or null when it has none.
        /// </summary>
        public static MagnifyingGlassController GetController(UIElement element)
        {
            return (MagnifyingGlassController)element.GetValue(ControllerProperty);
        }

        /// <summary>
        /// Takes the glass away from the element and stops it following the mouse.
        /// </summary>
        public void Clear()
        {
            if (this.m_Element == null)
                return;
            AdornerLayer.GetAdornerLayer(this.m_Element)?.Remove(this.m_Adorner);
            this.m_Adorner.DetachEvents();
            this.m_Element.ClearValue(ControllerProperty);
            this.m_Element = null;
            this.m_Adorner = null;
        }
        #endregion
    }
}
