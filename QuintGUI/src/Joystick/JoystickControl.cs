/*
 * Builds a three-by-three grid with a repeat button in the middle of each edge, and each button
 * calls one rotation on the linked scene control. LinkSceneCtrl must be called before presses have
 * any effect.
 */
using System;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using QuintInterfaces;

namespace QuintGUI.Joystick
{
    /// <summary>Four repeat buttons that rotate the linked scene up, down, left and right.</summary>
    public class JoystickControl : UserControl
    {
        private ISceneControl scene;

        public JoystickControl()
        {
            Grid grid = new Grid();
            // There are three rows and three columns; the centre cell and the corners stay empty.
            for (int i = 0; i < 3; i++)
            {
                grid.RowDefinitions.Add(new RowDefinition());
                grid.ColumnDefinitions.Add(new ColumnDefinition());
            }
            AddButton(grid, "\u25B2", 0, 1, () => scene.RotateUp());
            AddButton(grid, "\u25C0", 1, 0, () => scene.RotateLeft());
            AddButton(grid, "\u25B6", 1, 2, () => scene.RotateRight());
            AddButton(grid, "\u25BC", 2, 1, () => scene.RotateDown());
            Content = grid;
        }

        private void AddButton(Grid grid, string text, int row, int column, Action rotate)
        {
            RepeatButton button = new RepeatButton { Content = text };
            // Presses made before LinkSceneCtrl do nothing. A RepeatButton keeps raising Click
            // while it is held, so holding a button rotates the scene step after step.
            button.Click += (sender, e) => { if (scene != null) rotate(); };
            Grid.SetRow(button, row);
            Grid.SetColumn(button, column);
            grid.Children.Add(button);
        }

        public void LinkSceneCtrl(ISceneControl sceneControl)
        {
            scene = sceneControl;
        }
    }
}
