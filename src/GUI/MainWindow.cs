/*
 * Window that keeps a bin of asset preview boxes in step with Program.AssetList and shows the
 * selected asset in AssetProfile. Assets come in from a completed search, which is checked on a
 * worker thread and reported back through ThreadManager.Dispatch, or from a CSV file dropped on
 * the window. RemoveAsset takes them out again and picks another asset to show. The About,
 * Registration and search overlays are created once on demand and toggled by whether they are
 * currently children of their host grid, with the grid behind them blurred while they are open.
 * Program.StartUp runs in the constructor and Program.ShutDown runs when the window closes.
 */
namespace ChartSellaVik.GUI
{
    using System;
    using System.CodeDom.Compiler;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Runtime.CompilerServices;
    using System.Security;
    using System.Threading;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Data;
    using System.Windows.Input;
    using System.Windows.Media.Effects;
    using ChartSellaVik;
    using ChartSellaVik.Data;
    using ChartSellaVik.Helper;
    using static ChartSellaVik.Helper.Debug;
    using ChartSellaVik.legal;
    using ChartSellaVik.Properties;
    using ChartSellaVik.Viz;

    public partial class MainWindow : Window
    {
        // Fields
        private About about;
        /// <summary>
        /// Only the first download error of the session opens a message box; later errors only
        /// re-show DownloadErrorLabel.
        /// </summary>
        private bool FirstDownloadError = true;
        /// <summary>
        /// True while the glass theme is current; ChangeTheme flips it on each call.
        /// </summary>
        private bool IsDarkTheme = true;
        /// <summary>
        /// The search screen, About box and registration box are built lazily and then reused, so
        /// any state they hold carries over between openings.
        /// </summary>
        private SearchScreen searchscreen;
        private Registration registration;
        private SplashScreen SplashScreen;
        /// <summary>
        /// Static handle to the most recently constructed MainWindow, set first thing in the
        /// constructor.
        /// </summary>
        public static Window ME;

        // Methods
        public MainWindow(SplashScreen ss)
        {
            ME = this;
            Program.DownloadErrorEvent += new Program.DownloadErrorEventHandler(this.DownloadError);
            // The handler ignores isUpdateRequired and marshals onto the window's thread before
            // showing the modal Updater dialog. The helper class is written out in full to tell it
            // apart from the Updater dialog type.
            ChartSellaVik.Helper.Updater.UpdateAvailableEvent += isUpdateRequired => ThreadManager.Dispatch(this, () => {
                new Updater().ShowDialog();

              });
            // Runs before InitializeComponent, so Program.AssetList is already filled when
            // Window_Loaded builds the preview boxes.
            Program.StartUp();
            this.InitializeComponent();
            // Cleared until Window_Loaded binds the content to the saved children_count setting.
            this.QuickStats.Content = "";
            this.SplashScreen = ss;
            this.AssetBin.SearchBox.OnSearchComplete += new SearchScreen.SearchCompleteHandler(this.SearchComplete);
            base.Title = Program.DisplayName;
        }

        private void AboutButton_Click(object sender, RoutedEventArgs e)
        {
            this.OpenAboutBox();
        }

        public void AssetPreviewBoxClicked(AssetPreviewBox sender)
        {
            // Clicks on boxes in any other state, such as DownloadProblem, leave the profile
            // unchanged.
            if (sender.State == AssetPreviewBox.States.Active)
            {
                this.AssetProfile.SetAsset(sender.asset);
            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            this.ToggleRegistrationBox();
        }

        private void ChangeTheme()
        {
            // Starting from IsDarkTheme = true, the first call loads PlainTheme and labels the
            // button "Dark Theme"; the next call loads GlassTheme again.
            string themeName = "GlassTheme";
            if (this.IsDarkTheme)
            {
                themeName = "PlainTheme";
                this.ThemeButton.Content = "Dark Theme";
                this.IsDarkTheme = false;
            }
            else
            {
                this.ThemeButton.Content = "Plain Theme";
                this.IsDarkTheme = true;
            }
            ResourceDictionary dictionary = (ResourceDictionary)Application.LoadComponent(new Uri(@"GUI\Themes\" + themeName + ".xaml", UriKind.Relative));
            // The first merged dictionary is kept and every later one is dropped, so at most one
            // theme dictionary sits after it. With only one entry present, nothing is removed and
            // the new theme is simply appended.
            if (base.Resources.MergedDictionaries.Count > 1)
            {
                ResourceDictionary item = base.Resources.MergedDictionaries[0];
                base.Resources.MergedDictionaries.Clear();
                base.Resources.MergedDictionaries.Add(item);
            }
            base.Resources.MergedDictionaries.Add(dictionary);
        }

        private void ClearBlur(FrameworkElement uc)
        {
            // Removes the blur from InsideWindowGrid whatever element is passed in.
            this.InsideWindowGrid.BitmapEffect = null;
        }

        private void ClearRegistrationMenu_Click(object sender, RoutedEventArgs e)
        {
            new ClearRegistration().ShowDialog();
        }

        private void CloseAboutBox()
        {
            if (this.about != null)
            {
                this.SuperGrid.Children.Remove(this.about);
                this.about.Visibility = Visibility.Hidden;
            }
            // Clears the blur that OpenAboutBox put on MainGrid.
            this.MainGrid.BitmapEffect = null;
        }

        private void CloseRegistrationBox()
        {
            this.SuperGrid.Children.Remove(this.registration);
            this.MainGrid.BitmapEffect = null;
        }

        private void CloseSearchScreen()
        {
            this.WindowGrid.Children.Remove(this.searchscreen);
            // Assumes CreateSearchScreen has already run, since searchscreen is dereferenced here.
            this.searchscreen.Visibility = Visibility.Hidden;
            this.InsideWindowGrid.BitmapEffect = null;
        }

        private void ContactServerMenu_Click(object sender, RoutedEventArgs e)
        {
            SellaVik.ForceUpdate();
        }

        private void CreateAboutBox()
        {
            if (this.about == null)
            {
                this.about = new About();
                this.about.Close += new About.CloseHandler(this.CloseAboutBox);
            }
        }

        private void CreateSearchScreen()
        {
            if (this.searchscreen == null)
            {
                this.searchscreen = new SearchScreen();
            }
        }

        private void DoBlur(FrameworkElement uc, double radius)
        {
            BlurBitmapEffect effect = new BlurBitmapEffect
            {
                Radius = radius
            };
            uc.BitmapEffect = effect;
        }

        public void DownloadError()
        {
            ThreadManager.Dispatch(this, delegate
            {
                if (FirstDownloadError)
                {
                    FirstDownloadError = false;
                    Message.Error("There was a problem during download. Please check your internet connection.");
                }
                // Switching to Hidden and then to Visible raises two visibility changes even when
                // the label is already showing, so anything reacting to that change runs again on
                // every error.
                DownloadErrorLabel.Visibility = System.Windows.Visibility.Hidden;
                DownloadErrorLabel.Visibility = System.Windows.Visibility.Visible;
            });
        }
        private void FullScreen_Click(object sender, RoutedEventArgs e)
        {
            this.MinMaxWindow();
        }

        /// <summary>
        /// Returns true only when the CSV parses and the asset is added, shown and made active; on
        /// any exception it shows the message and returns false.
        /// </summary>
        private bool LoadFromFile(string file)
        {
            try
            {
                Asset asset = Program.AssetFromCSV(file);
                Program.AssetList.Add(asset);
                AssetPreviewBox box = new AssetPreviewBox(asset, this);
                this.AssetBin.Bin.Children.Add(box);
                this.AssetBin.scrollViewer.ScrollToBottom();
                box.SetState(AssetPreviewBox.States.Active);
                this.AssetProfile.SetAsset(asset);
                return true;
            }
            catch (Exception exception)
            {
                Message.Error(exception.Message);
                return false;
            }
        }

        private void MenuItem_Checked(object sender, RoutedEventArgs e)
        {
            // Sets the static weekend-hiding flag from the menu's check state, then re-applies a
            // one-year interval view when an asset is loaded, so the chart range resets to one
            // year.
            HideWeekend.Hide = ((MenuItem)sender).IsChecked;
            if (this.AssetProfile.ChartBoard.Asset != null)
                this.AssetProfile.ChartBoard.IntervalView(ChartBoard.TimeInterval.Year1);
        }

        private void MinMaxWindow()
        {
            // A borderless window style marks full-screen mode, so this toggles between full
            // screen and a normal resizable window.
            if (base.WindowStyle == WindowStyle.None)
            {
                base.WindowState = WindowState.Normal;
                base.WindowStyle = WindowStyle.SingleBorderWindow;
                base.ResizeMode = ResizeMode.CanResize;
                this.FullScreenMenuItem.IsChecked = false;
            }
            else
            {
                // The window goes through Normal before it loses its border and is maximized, so
                // the maximized size is worked out for the borderless window.
                base.WindowState = WindowState.Normal;
                base.ResizeMode = ResizeMode.NoResize;
                base.WindowStyle = WindowStyle.None;
                base.WindowState = WindowState.Maximized;
                this.FullScreenMenuItem.IsChecked = true;
            }
        }

        private void OpenAboutBox()
        {
            // Closing the registration box first keeps the two overlays on MainGrid from showing
            // together.
            this.CloseRegistrationBox();
            this.CreateAboutBox();
            // Acts as a toggle: if the About box is already in SuperGrid, this call closes it
            // instead.
            if (this.about.Parent != this.SuperGrid)
            {
                this.DoBlur(this.MainGrid, 10.0);
                this.SuperGrid.Children.Add(this.about);
                this.about.Visibility = Visibility.Visible;
            }
            else
            {
                this.CloseAboutBox();
            }
        }

        private void OpenSearchScreen()
        {
            this.CreateSearchScreen();
            if (this.searchscreen.Parent != this.WindowGrid)
            {
                this.DoBlur(this.InsideWindowGrid, 10.0);
                this.WindowGrid.Children.Add(this.searchscreen);
                this.searchscreen.Visibility = Visibility.Visible;
                // Top-left alignment makes the margin work as an offset, so the screen opens with
                // its corner at the mouse position measured relative to this window.
                this.searchscreen.HorizontalAlignment = HorizontalAlignment.Left;
                this.searchscreen.VerticalAlignment = VerticalAlignment.Top;
                this.searchscreen.Margin = new Thickness(Mouse.GetPosition(this).X, Mouse.GetPosition(this).Y, 0.0, 0.0);
            }
            else
            {
                this.CloseSearchScreen();
            }
        }

        private void PoweredByButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Opens the address with the system's default handler; any exception from the
                // launch is ignored.
                Process.Start("http://www.eoddata.com");
            }
            catch
            {
            }
        }

        public void RemoveAsset(AssetPreviewBox apb)
        {
            this.AssetBin.Remove(apb);
            Program.AssetList.Remove(apb.asset);
            // When the removed asset was on display, the first remaining box is shown; with no
            // boxes left the profile is set to Empty.
            if (this.AssetProfile.Asset == apb.asset)
            {
                if (this.AssetBin.Bin.Children.Count == 0)
                {
                    this.AssetProfile.SetState(AssetProfile.States.Empty);
                }
                else
                {
                    // Assumes every child of Bin is an AssetPreviewBox; any other child would make
                    // this null.
                    this.AssetProfile.SetAsset((this.AssetBin.Bin.Children[0] as AssetPreviewBox).asset);
                }
            }
            this.StartScreen();
        }

        private void SearchComplete(object sender, Asset asset)
        {
            // If an equal asset is already held, it is shown instead and the new one is discarded.
            Asset existing = Program.AlreadyGot(asset);
            if (existing != null)
            {
                this.AssetProfile.SetAsset(existing);
                this.StartScreen();
            }
            else
            {
                // The asset is added to the list and bin right away, before it is validated on a
                // worker thread; the box stays out of the Active state until then.
                PriceStorage.UpdateQuote(asset);
                Program.AssetList.Add(asset);
                AssetPreviewBox box = new AssetPreviewBox(asset, this);
                this.AssetBin.Add(box);
                this.AssetBin.scrollViewer.ScrollToBottom();
                
                // UI work inside the thread goes through ThreadManager.Dispatch, because the box
                // and profile belong to the window's thread.
                ThreadManager.RunThread(() => {
                    Thread.CurrentThread.Name = "MainWindow.SearchComplete Loading asset data";
                    try
                    {
                        // Checking IsValid is inside the try, so any exception it raises is sorted
                        // into the handlers below.
                        if (asset.IsValid)
                        {
                            ThreadManager.Dispatch(this, () =>
                            {
                                box.SetState(AssetPreviewBox.States.Active);
                                AssetProfile.SetAsset(asset);
                            });

                            return;
                        }
                        ThreadManager.Dispatch(this, () =>
                        {
                            // An invalid asset removes its own box, then also removes any
                            // remaining box found for the same symbol.
                            RemoveAsset(box);
                            AssetPreviewBox toremove = AssetBin.Find(asset.Symbol);
                            if (toremove != null)
                            {
                                RemoveAsset(toremove);
                                Program.AssetList.Remove(toremove.asset);
                            }
                        });
                    }
                    catch (SellaVik.DownloadFailedException)
                    {
                        // On a download failure the asset stays in the bin and list, marked
                        // DownloadProblem, rather than being removed.
                        ThreadManager.Dispatch(this, () =>
                        {
                            DownloadError();
                            box.SetState(AssetPreviewBox.States.DownloadProblem);
                        });
                    }
                    catch
                    {
                        ThreadManager.Dispatch(this, () =>
                        {
                            RemoveAsset(box);
                            Program.AssetList.Remove(asset);
                            Message.Error("Sorry, there was a problem getting that asset for you.");
                        });
                    }
                }
            );
                // Runs as soon as the thread is started, not after validation, so the start
                // message reflects the asset already added.
                this.StartScreen();
            }
        }

        private void SearchScreen_Click(object sender, RoutedEventArgs e)
        {
            this.OpenSearchScreen();
        }

        private void StartScreen()
        {
            this.ShowHideStartMessage();
        }

        private void ShowHideStartMessage()
        {
            // Shows the getting-started message only while no assets are held; both branches go
            // through Dispatch so callers on any thread can use it.
            if (Program.AssetList.Count == 0)
            {
                ThreadManager.Dispatch(this, delegate {
                    this.GetStarted.Visibility = Visibility.Visible;
                });
            }
            else
            {
                ThreadManager.Dispatch(this, delegate {
                    this.GetStarted.Visibility = Visibility.Hidden;
                });
            }
        }
        private void ShowStartScreenMessageAdmin()
        {
            // Toggles the message regardless of how many assets are held.
            if (this.GetStarted.Visibility == Visibility.Visible)
            {
                this.GetStarted.Visibility = Visibility.Hidden;
            }
            else
            {
                this.GetStarted.Visibility = Visibility.Visible;
            }
        }

        private void ThemeButton_Click(object sender, RoutedEventArgs e)
        {
            this.ChangeTheme();
        }

        private void ToggleRegistrationBox()
        {
            this.CloseAboutBox();
            if (this.registration == null)
            {
                this.registration = new Registration();
                // The box's Close event calls this same method, and because the box is then a
                // child of SuperGrid, the call closes it.
                this.registration.Close += new Registration.CloseHandler(this.ToggleRegistrationBox);
            }
            if (this.registration.Parent != this.SuperGrid)
            {
                this.DoBlur(this.MainGrid, 10.0);
                this.SuperGrid.Children.Add(this.registration);
            }
            else
            {
                this.CloseRegistrationBox();
            }
        }

        private void Window_DragEnter(object sender, DragEventArgs e)
        {
            // Only the first dropped file is looked at. The extension check is case-sensitive, so
            // "prices.CSV" gets no blur cue.
            string[] data = (string[])e.Data.GetData(DataFormats.FileDrop, true);
            if (data != null)
            {
                string file = data[0];
                if (file.EndsWith(".csv"))
                {
                    this.DoBlur(this.InsideWindowGrid, 5.0);
                }
            }
        }

        private void Window_Drop(object sender, DragEventArgs e)
        {
            string[] data = (string[])e.Data.GetData(DataFormats.FileDrop, true);
            if (data != null)
            {
                string file = data[0];
                // The blur is cleared whether or not the file loaded; a load failure has already
                // been reported by LoadFromFile.
                if (file.EndsWith(".csv") && this.LoadFromFile(file))
                {
                    this.ShowHideStartMessage();
                }
                this.ClearBlur(this.InsideWindowGrid);
            }
        }

        private void Window_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // A preview event, so it runs before any control under the mouse. Any press hides the
            // start message, and leaving Handled false lets the click reach its target.
            this.GetStarted.Visibility = Visibility.Hidden;
            e.Handled = false;
        }

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.F11)
            {
                this.MinMaxWindow();
            }
            else if ((e.Key == Key.Escape) && (base.WindowStyle == WindowStyle.None))
            {
                this.MinMaxWindow();
            }
            else if ((e.Key == Key.Q) && (Keyboard.Modifiers == ModifierKeys.Control))
            {
                base.Close();
            }
            else if ((e.Key == Key.F12) && (Keyboard.Modifiers == ModifierKeys.Control))
            {
                new DebugWindow().Show();
            }
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            Program.ShutDown();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (ChartSellaVik.legal.Registration.IsRegistered)
            {
                this.RegisterNowButton.Visibility = Visibility.Hidden;
            }
            this.ShowHideStartMessage();
            // Builds a preview box for each asset loaded by Program.StartUp, and shows the first
            // asset when none is on display yet.
            foreach (Asset asset in Program.AssetList)
            {
                AssetPreviewBox box = new AssetPreviewBox(asset, this);
                this.AssetBin.Add(box);
            }
            if ((this.AssetProfile.Asset == null) && (Program.AssetList.Count != 0))
            {
                this.AssetProfile.SetAsset(Program.AssetList[0]);
            }
            this.AssetProfile.ChartBoard.Mother = this;
            this.AssetProfile.MainWindow = this;
            // The splash screen handed to the constructor is closed only after the bin and profile
            // are filled.
            this.SplashScreen.Close();
            this.Focus();
            // ContactServerBox's visibility follows the inverse of
            // SellaVik.MySelf.HasContactedServer through InverseVisibilityConverter.
            Binding contactBinding = new Binding("HasContactedServer")
            {
                Source = SellaVik.MySelf,
                Converter = new InverseVisibilityConverter()
            };
            this.ContactServerBox.SetBinding(UIElement.VisibilityProperty, contactBinding);
            this.QuickStats.SetBinding(ContentControl.ContentProperty, new Binding("children_count") { Source = Settings.Default });
            // Formats the bound count with group separators, e.g. 12345 shows as "12,345 Children
            // Saved!" under a culture that groups with commas.
            this.QuickStats.ContentStringFormat = "{0:#,0} Children Saved!";
        }
    }
}
