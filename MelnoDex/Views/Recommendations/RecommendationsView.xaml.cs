/*
 * Code-behind for a user control that only loads its XAML and holds no logic.
 */
using System.Windows.Controls;

namespace MelnoDex.Views.Recommendations
{
    public partial class RecommendationsView : UserControl
    {
        public RecommendationsView()
        {
            InitializeComponent();
        }
    }
}
