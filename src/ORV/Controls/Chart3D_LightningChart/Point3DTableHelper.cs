/*
 * Read-only record pairing a grid row and column with the Point3D at that cell; the private
 * setters leave the values fixed by the constructor.
 */
using System.Windows.Media.Media3D;

namespace ORV.Controls.Chart3D_LightningChart
{
    public class Point3DTableHelper
    {
        public Point3DTableHelper(int row,int col,Point3D value) {
            Row = row;
            Col = col;
            Value = value;
        }

        public int Row {
            get;
            private set;
        }

        public int Col {
            get;
            private set;
        }

        public Point3D Value {
            get;
            private set;
        }
    }
}
