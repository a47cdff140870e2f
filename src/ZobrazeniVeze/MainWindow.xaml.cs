/*
 * Reads a text plan of a block tower into an in-memory model and shows it as a floor plan, a side
 * view, a 3D scene or a count of block sizes. LoadFile parses the file into a Tower, whose floors
 * are keyed by number and hold cubes with a grid position, size and color. It stores the result in
 * CurrentTower and resets the views and floor selectors. Each button handler reads CurrentTower
 * and then makes one of Grid2D, Grid3D or GridRecap visible. The handlers need a loaded tower, so
 * OpenButton_Click enables LoadedControls only after LoadFile returns without an exception.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Media.Media3D;
using System.Windows.Shapes;
using DragEventArgs = System.Windows.DragEventArgs;
using DragDropEffects = System.Windows.DragDropEffects;
using System.Windows.Documents;

namespace ZobrazeniVeze
{
    class Tower
    {
        /// <summary>
        /// Size of the tower in grid cells, from the plan's first line; it sets the 2D canvas size
        /// and how many cells the side view scans.
        /// </summary>
        public int Width = 0;
        public int Height = 0;
        public string Type;
        /// <summary>
        /// Keyed by the floor number written in the file; the drawing code treats floor numbers as
        /// 1-based.
        /// </summary>
        public Dictionary<int, Floor> Floors = new Dictionary<int, Floor>();
    }

    class Floor
    {
        public List<Cube> Cubes = new List<Cube>();
    }

    class Cube
    {
        /// <summary>
        /// X and Y are the 1-based cell of the cube's corner; Width spans along X and Height along
        /// Y, so every cube is exactly one floor tall.
        /// </summary>
        public int Width = 0;
        public int Height = 0;
        public int X = 0;
        public int Y = 0;
        public Color Color;  
    }

    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        Tower CurrentTower;

        public MainWindow()
        {
            InitializeComponent();            
        }

    
        private void OpenButton_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.OpenFileDialog d = new System.Windows.Forms.OpenFileDialog();
            d.CheckPathExists = true;
            d.CheckFileExists = true;
            d.ValidateNames = true;
            d.Title = "Otevřít stavební plán";
            d.Filter = "All files|*.*";
            if (d.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                // CurrentTower is replaced only after the whole file parses, so a failure keeps
                // the earlier tower, and the early return leaves LoadedControls unchanged.
                try
                {
                    LoadFile(d.FileName);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message);
                    return;
                }
                LoadedControls.IsEnabled = true;
            }
        }

        void LoadFile(string filename)
        {
            // Открываем файл
            StreamReader sr = new StreamReader(filename);

            Tower NewTower = new Tower();

            // Первая строка - параметры башни
            string[] FirstLineWords = SplitBySpace(sr.ReadLine());
            
            // The first line needs at least three whitespace-separated words, e.g. "20 15 T" gives
            // Width 20, Height 15 and Type "T".
            NewTower.Width = int.Parse(FirstLineWords[0]);
            NewTower.Height = int.Parse(FirstLineWords[1]);
            NewTower.Type = FirstLineWords[2];

            // остальные данные
            while (!sr.EndOfStream)
            {
                string[] words = SplitBySpace(sr.ReadLine());

                // Lines that do not have exactly five words, including blank ones, are skipped.
                if (words.Length != 5)
                    continue;

                // Block line format: floor x y color size, e.g. "2 3 4 R 2x3" gives floor 2, X 3,
                // Y 4, red, Width 2 and Height 3. A floor entry is created the first time its
                // number appears.
                int Floor = int.Parse(words[0]);
                if (NewTower.Floors.ContainsKey(Floor) == false)
                {
                    Floor NewFloor = new Floor();
                    NewTower.Floors.Add(Floor, NewFloor);
                }

                Floor F = NewTower.Floors[Floor];
                Cube NewCube = new Cube();
                NewCube.X = int.Parse(words[1]);
                NewCube.Y = int.Parse(words[2]);
                // Only the first character of the color word is used.
                NewCube.Color = GetCubeColor(words[3][0]);
                // Tries a lowercase 'x' separator first, then an uppercase 'X'; "3X2" splits into
                // one piece on 'x' and into two on 'X'.
                string[] WidthHeight = words[4].Split('x');
                if (WidthHeight.Length != 2)
                {
                    WidthHeight = words[4].Split('X');                    
                    if (WidthHeight.Length != 2)
                        throw new Exception("Error loading file - invalid size for block " + string.Join(" ", words));
                }
                NewCube.Width = int.Parse(WidthHeight[0]);
                NewCube.Height = int.Parse(WidthHeight[1]);
                F.Cubes.Add(NewCube);

            }

            CurrentTower = NewTower;

            // Hides every view, because each one still shows the previous tower.
            Grid2D.Visibility = Visibility.Hidden;
            Grid3D.Visibility = Visibility.Hidden;
            GridRecap.Visibility = Visibility.Hidden;

            FloorsComboBox.Items.Clear();
            foreach (int f in NewTower.Floors.Keys)
                FloorsComboBox.Items.Add(f);
            // Selects the first listed floor for the floor-plan view.
            FloorsComboBox.SelectedIndex = 0;

            // The slider value is the number of floors that Draw3D shows, counted from floor 1; it
            // starts at all floors.
            FloorsSlider.Maximum = NewTower.Floors.Count;
            FloorsSlider.Minimum = 1;
            FloorsSlider.Value = FloorsSlider.Maximum;
        }

        /// <summary>
        /// Splits on runs of any whitespace and drops empty pieces, e.g. "  2 3\t4 " gives
        /// ["2","3","4"]; leading whitespace is skipped because sb is still empty, and the last
        /// word is flushed after the loop.
        /// </summary>
        string[] SplitBySpace(string InputString)
        {
            StringBuilder sb = new StringBuilder();
            List<string> words = new List<string>();

            for (int i = 0; i < InputString.Length; i++)
                if (!char.IsWhiteSpace(InputString[i]))
                    sb.Append(InputString[i]);
                else if (sb.Length != 0)
                {
                    words.Add(sb.ToString());
                    sb.Clear();
                }
            if (sb.Length != 0)
            {
                words.Add(sb.ToString());
                sb.Clear();
            }


            return words.ToArray();
        }

        /// <summary>
        /// Any letter other than these five, including lowercase letters, gives black.
        /// </summary>
        Color GetCubeColor(char c)
        {
            switch (c)
            {
                case 'R':
                    return Color.FromRgb(255, 0, 0);
                case 'Y':
                    return Color.FromRgb(255, 255, 0);
                case 'A':
                    return Color.FromRgb(0, 255, 255);
                case 'G':
                    return Color.FromRgb(0, 255, 0);
                case 'B':
                    return Color.FromRgb(0, 0, 255);
                default:
                    break;
            }
            return Colors.Black;
        }

        private void ButtonRecap_Click(object sender, RoutedEventArgs e)
        {
            RecapText.Inlines.Clear();

            Run r = new Run();
            r.FontWeight = FontWeights.Bold;
            r.FontSize = 20;
            r.Text = "Recaputilation of used blocks\n\n";
            RecapText.Inlines.Add(r);

            // Keys are ordered as text, not by number, so "10x2" comes before "3x2".
            SortedDictionary<string, int> CubeSizesDic = new SortedDictionary<string, int>();

            foreach (Floor f in CurrentTower.Floors.Values)
            {
                foreach (Cube c in f.Cubes)
                {
                    // Puts the larger side first so that both orientations count as one size: 2x3
                    // and 3x2 both become "3x2".
                    string k;
                    if (c.Width <= c.Height)
                        k = c.Height + "x" + c.Width;
                    else
                        k = c.Width + "x" + c.Height;

                    if (CubeSizesDic.ContainsKey(k) == false)
                        CubeSizesDic.Add(k, 1);
                    else
                        CubeSizesDic[k]++;
                }
            }

            foreach (KeyValuePair<string, int> kvp in CubeSizesDic)
                RecapText.Inlines.Add(kvp.Value + " cubes of size " + kvp.Key + "\n");

            Grid2D.Visibility = Visibility.Hidden;
            Grid3D.Visibility = Visibility.Hidden;
            GridRecap.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Draws the selected floor at 8 pixels per cell, with cell 1 at the canvas edge. For
        /// example, X 3, Y 2, Width 2, Height 1 gives Left 16, Top 8 and a 16x8 rectangle.
        /// </summary>
        private void ButtonShowFloor_Click(object sender, RoutedEventArgs e)
        {
            Canvas2D.Children.Clear();

            // Unboxes the floor number that LoadFile put in the combo box.
            int SelectedFloor = (int)FloorsComboBox.SelectedItem;

            Canvas2D.Width = CurrentTower.Width * 8;
            Canvas2D.Height = CurrentTower.Height * 8;

            foreach (Cube c in CurrentTower.Floors[SelectedFloor].Cubes)
            {
                Rectangle r = new Rectangle();
                Canvas.SetTop(r, (c.Y - 1) * 8);
                Canvas.SetLeft(r, (c.X - 1) * 8);
                r.Fill = new SolidColorBrush(c.Color);
                r.Width = c.Width * 8;
                r.Height = c.Height * 8;
                r.Stroke = Brushes.Black;
                r.StrokeThickness = 1;
                Canvas2D.Children.Add(r);
            }

            Grid2D.Visibility = Visibility.Visible;
            Grid3D.Visibility = Visibility.Hidden;
            GridRecap.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Draws one 8-pixel row per floor, stacked from the bottom, showing only the cubes that
        /// touch the chosen outer face.
        /// </summary>
        private void ButtonShowSide_Click(object sender, RoutedEventArgs e)
        {
            Canvas2D.Children.Clear();

            Canvas2D.Height = CurrentTower.Floors.Count * 8;

            List<Cube> PrintedCubesList = new List<Cube>();

            // Front and back views scan along X on a fixed row Y (1 for back, Height for front).
            // Left and right views scan along Y on a fixed column X (1 for left, Width for right).
            bool front = FrontCheck.IsChecked.Value | BackCheck.IsChecked.Value;
            int fixed_value = -1;
            if (front)
            {
                Canvas2D.Width = CurrentTower.Width * 8;
                fixed_value = BackCheck.IsChecked.Value? 1 : CurrentTower.Height; //y = back ? 1 : height
            }
            else
            {
                Canvas2D.Width = CurrentTower.Height * 8;
                fixed_value = LeftCheck.IsChecked.Value? 1 : CurrentTower.Width;    //x = left ? 1 : width
            }

            foreach (KeyValuePair<int, Floor> f in CurrentTower.Floors)
            {
                // A cube wider than one cell is found again at each cell it covers, so
                // PrintedCubesList keeps it from being drawn more than once. Cells with no cube
                // leave a gap.
                for (int i = 1; i <= (front ? CurrentTower.Width : CurrentTower.Height); i++)
                {                    
                    Cube CurrentCube = GetCube(front ? i : fixed_value, front ? fixed_value : i, f.Key);
                    
                    if (CurrentCube == null || PrintedCubesList.Contains(CurrentCube))
                        continue;
                    
                    Rectangle r = new Rectangle();
                    r.Height = 8;
                    r.Width = front ? CurrentCube.Width * 8 : CurrentCube.Height * 8;
                    r.Fill = new SolidColorBrush(CurrentCube.Color);
                    r.Stroke = Brushes.Black;
                    r.StrokeThickness = 1;
                    Canvas.SetBottom(r, (f.Key - 1) * 8);

                    // Back and right views are measured from the right edge, which mirrors them as
                    // seen from that side. For example, a front-view cube with X 3 and Width 2
                    // gets Left 16 and a width of 16.
                    if (BackCheck.IsChecked.Value | RightCheck.IsChecked.Value)
                        Canvas.SetRight(r, front ? ((CurrentCube.X - 1) * 8) : ((CurrentCube.Y - 1) * 8));
                    else
                        Canvas.SetLeft(r, front ? ((CurrentCube.X - 1) * 8) : ((CurrentCube.Y - 1) * 8));

                    PrintedCubesList.Add(CurrentCube);
                    Canvas2D.Children.Add(r);
                }
            }

            Grid2D.Visibility = Visibility.Visible;
            Grid3D.Visibility = Visibility.Hidden;
            GridRecap.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Returns the first cube on the floor whose cell range contains (x, y), or null if none
        /// does. The ranges are half-open, so X 3 with Width 2 covers x = 3 and 4.
        /// </summary>
        Cube GetCube(int x, int y, int Floor)
        {
            foreach (Cube c in CurrentTower.Floors[Floor].Cubes)
                if ( c.X <= x && x < c.X + c.Width && c.Y <= y && y < c.Y + c.Height)
                    return c;
            return null;
        }

        private void ButtonShow3D_Click(object sender, RoutedEventArgs e)
        {
            Draw3D((int)FloorsSlider.Value);
            Grid2D.Visibility = Visibility.Hidden;
            Grid3D.Visibility = Visibility.Visible;
            GridRecap.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Rebuilds the scene from nothing each call. Clear also removes the light, so it is added
        /// again at the end.
        /// </summary>
        void Draw3D(int NumberOfFloors)
        {
            ViewportFor3D.Children.Clear();

            for (int i = 1; i <= NumberOfFloors; i++)
            {
                foreach (Cube c in CurrentTower.Floors[i].Cubes)
                {
                    // Cloning gives each cube its own transform and material, so the shared
                    // resource is not changed.
                    GeometryModel3D m = ((GeometryModel3D)FindResource("SmallCube")).Clone();
                    Transform3DGroup t3dg = (Transform3DGroup)m.Transform;
                    DiffuseMaterial mat = (DiffuseMaterial)m.Material;

                    // Scale is added before translate, so the offset stays in world units: 0.1 per
                    // cell. File Y runs along negative Z, and the floor number sets the vertical
                    // position.
                    t3dg.Children.Add(new ScaleTransform3D(c.Width, 1, c.Height));
                    t3dg.Children.Add(new TranslateTransform3D((c.X - 1) * 0.1, (i - 1) * 0.1, -(c.Y - 1) * 0.1));
                    mat.Brush = new SolidColorBrush(c.Color);
                    ViewportFor3D.Children.Add(new ModelVisual3D() { Content = m });
                }
            }

            ViewportFor3D.Children.Add((ModelVisual3D)FindResource("LightSource"));
        }

        /// <summary>
        /// Redraws only while the 3D view is shown; otherwise the value is read at the next Show 3D
        /// click.
        /// </summary>
        private void FloorsSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (Grid3D.Visibility == Visibility.Visible)
                Draw3D((int)FloorsSlider.Value);
        }
    }
}
