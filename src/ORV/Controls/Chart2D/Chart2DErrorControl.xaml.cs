// Shown over the 2D chart (DataContext: Chart2DViewModel) when nothing can be drawn, with the reason.
using System.Windows.Controls;

namespace ORV.Controls.Chart2D
{
    public partial class Chart2DErrorControl : UserControl
    {
        public Chart2DErrorControl()
        {
            InitializeComponent();
        }
    }
}
