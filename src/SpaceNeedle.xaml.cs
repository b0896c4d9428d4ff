/*
 * Backs a user control whose visuals come from its XAML markup. The code only loads that markup
 * and exposes a Label string dependency property, which defaults to null.
 */
using System.Windows;
using ThinkGeo.MapSuite.Core;
using System.Windows.Controls;

namespace WELNEVEL.MapSuiteEx
{
    /// <summary>
    /// Interaction logic for SpaceNeedle.xaml
    /// </summary>
    public partial class SpaceNeedle : UserControl
    {
        public SpaceNeedle()
        {
            // Loads and connects the XAML-defined content; markup elements are not available
            // before this call.
            InitializeComponent();
        }

        /// <summary>
        /// AffectsRender makes any change to Label invalidate the control's rendering.
        /// </summary>
        public static readonly DependencyProperty LabelProperty =
        DependencyProperty.Register("Label",
                                    typeof(string),
                                    typeof(SpaceNeedle),
                                    new FrameworkPropertyMetadata(
                                        null,
                                        FrameworkPropertyMetadataOptions.AffectsRender));
        public string Label
        {
            get { return (string)GetValue(LabelProperty); }
            set { SetValue(LabelProperty, value); }
        }
    }
}
