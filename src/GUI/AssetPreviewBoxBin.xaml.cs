/*
 * Holds asset preview boxes in the Bin panel and lets the user reorder them by dragging. A left
 * press on a box lifts it into ControlGrid as a half-transparent floating box and leaves an
 * AssetPreviewBoxFiller at its slot. Mouse moves slide that placeholder to the box under the
 * pointer. Releasing, leaving the panel, or moving without the button drops the box at the
 * placeholder and repeats the move in Program.AssetList. The control also switches between an
 * expanded and a nearly zero width, and opens a search popup that closes when a search completes.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ChartSellaVik.Data;

namespace ChartSellaVik.GUI
{
    /// <summary>
    /// Interaction logic for AssetPreviewBoxBin.xaml
    /// </summary>
    public partial class AssetPreviewBoxBin : UserControl
    {
        static int Expanded = 320;
        static int Squashed = 1;

        /// <summary>
        /// Drag state shared by the mouse handlers: whether a drag is active, the placeholder's
        /// current index, the lifted box, the grab offset inside it and its margin before lifting.
        /// </summary>
        bool _isDown;
        int index;
        AssetPreviewBox dragged;
        AssetPreviewBoxFiller filler = new AssetPreviewBoxFiller();
        double mx;
        double my;
        Thickness oldMargin;

        public AssetPreviewBoxBin()
        {
            InitializeComponent();
            SearchBox.OnSearchComplete += (a, b) => { myPopup.IsOpen = false; };
        }

        public int Count { get { return Bin.Children.Count; } }

        #region Reorder Assets

        private void sp_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed && e.Source != Bin && e.Source is AssetPreviewBox)
            {
                this.dragged = (AssetPreviewBox) e.Source;

                double Width = dragged.ActualWidth;
                double Height = dragged.ActualHeight;

                // The pointer's offset inside the box, so the box keeps the same spot under the
                // pointer while it floats.
                mx = e.GetPosition(dragged).X;
                my = e.GetPosition(dragged).Y;
                oldMargin = dragged.Margin;

                index = Bin.Children.IndexOf(dragged);
                // Swapping the box for the filler keeps the remaining boxes from shifting and
                // marks where the box will land.
                Bin.Children.RemoveAt(index);
                Bin.Children.Insert(index, filler);

                dragged.Opacity = .5;
                // Fixing the size and aligning top-left stop the box from stretching to fill
                // ControlGrid. Its margin then places it at the pointer position minus the grab
                // offset.
                dragged.Width = Width;
                dragged.Height = Height;
                dragged.HorizontalAlignment = HorizontalAlignment.Left;
                dragged.VerticalAlignment = VerticalAlignment.Top;
                dragged.Margin = new Thickness(e.GetPosition(ControlGrid).X-mx, e.GetPosition(ControlGrid).Y-my, 0, 0);
                Grid.SetRowSpan(dragged, 3);
                ControlGrid.Children.Add(dragged);

                _isDown = true;
            }

        }

        private void sp_MouseMove(object sender, MouseEventArgs e)
        {
            if (_isDown)
            {
                if (e.LeftButton == MouseButtonState.Pressed)
                {
                    // Only the vertical position follows the mouse; the left margin stays where
                    // the drag began.
                    dragged.Margin = new Thickness(dragged.Margin.Left, e.GetPosition(ControlGrid).Y - my, 0, 0);

                    foreach (UIElement a in Bin.Children)
                    {
                        Point pos = e.GetPosition(a);

                        if (pos.X >= 0 && pos.X <= a.RenderSize.Width)
                        {
                            if (pos.Y >= 0 && pos.Y <= a.RenderSize.Height)
                            {

                                int index = Bin.Children.IndexOf(a);
                                if (index == this.index) break;

                                // Removing the filler and reinserting it at the hovered index puts
                                // it after the hovered box when moving down and before it when
                                // moving up. For example, [A, F, B, C] hovering C at index 3 gives
                                // [A, B, C, F].
                                Bin.Children.Remove(filler);
                                Bin.Children.Insert(index, filler);
                                this.index = index;
                                // The loop must stop here because the children collection was just
                                // changed while being enumerated.
                                break;
                            }
                        }

                    }
                }
                else
                {
                    // A move without the left button pressed ends the drag at the placeholder's
                    // slot.
                    DropDragged();
                }
            }
        }

        private void DropDragged()
        {
            if (_isDown)
            {
                Bin.Children.Remove(filler);
                ControlGrid.Children.Remove(dragged);

                // Clears the explicit size and alignment set during the drag so the box again
                // sizes from the panel, then restores the saved margin.
                dragged.ClearValue(MarginProperty);
                dragged.ClearValue(HeightProperty);
                dragged.ClearValue(WidthProperty);
                dragged.ClearValue(HorizontalAlignmentProperty);
                dragged.ClearValue(VerticalAlignmentProperty);

                dragged.Margin = oldMargin;
                dragged.Opacity = 1;

                Bin.Children.Insert(index, dragged);

                // Moves the asset in Program.AssetList to the index the box now has in Bin.
                Program.AssetList.Remove(dragged.asset);
                Program.AssetList.Insert(index, dragged.asset);

                _isDown = false;
            }
        }

        private void sp_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            DropDragged();
        }

        private void Bin_MouseLeave(object sender, MouseEventArgs e)
        {
            DropDragged();
        }

        #endregion //Reorder Assets

        public void Add(AssetPreviewBox a)
        {
            Bin.Children.Add(a);
        }

        public void Remove(AssetPreviewBox a)
        {
            Bin.Children.Remove(a);
        }

        /// <summary>
        /// Matches by reference and returns the first box holding the asset, or null when none
        /// does.
        /// </summary>
        public AssetPreviewBox Find(Asset asset)
        {
            foreach (AssetPreviewBox a in Bin.Children)
            {
                if (a.asset == asset)
                {
                    return a;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the first box whose asset Symbol equals the given text, or null.
        /// </summary>
        public AssetPreviewBox Find(string Symbol)
        {
            foreach (AssetPreviewBox a in Bin.Children)
            {
                if (a.asset.Symbol == Symbol)
                {
                    return a;
                }
            }
            return null;
        }

        #region Expansion Events

        private void Label_MouseDown_1(object sender, MouseButtonEventArgs e)
        {
            // Expanded is 320 and Squashed is 1. The Expand element is hidden while expanded and
            // shown while squashed.
            this.Width = Expanded;
            Expand.Visibility = System.Windows.Visibility.Collapsed;
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            this.Width = Squashed;
            Expand.Visibility = System.Windows.Visibility.Visible;
        }

        #endregion //Expansion Events

        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            // Toggles the search popup; the constructor also closes it when SearchBox reports a
            // completed search.
            this.myPopup.IsOpen = !this.myPopup.IsOpen;
        }
    }
}
