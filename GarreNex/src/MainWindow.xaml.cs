/*
 * Shows the company chooser. The constructor takes the shared parent from Switcher.pageSwitcher,
 * copies the configured companies into the bound Companies collection, sizes the logos from their
 * count and the screen, and then creates the SelectCompany command. Choosing a company stores it
 * on the parent as the current lookup company and switches to the contact directory page. Any
 * exception during construction is logged, shown in a message box, and ends the process.
 */
using System.Windows.Controls;
using System.ComponentModel;

using System.Windows;
using System;
using Microsoft.Lync.Model.Conversation;
using Microsoft.Lync.Model;
using System.Diagnostics;

using System.Collections.ObjectModel;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.IO;
using System.Security.RightsManagement;
using System.Configuration;
using System.Windows.Threading;

using System.Windows.Forms;

using Path = System.IO.Path;
using MessageBox = System.Windows.MessageBox;

namespace GarreNex
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : System.Windows.Controls.UserControl, INotifyPropertyChanged, ISwitchable
    {
        public event PropertyChangedEventHandler PropertyChanged;
        public void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Logo width and height are held as strings, which lets the height carry the text auto as
        /// well as pixel counts; calCButtonCompanies replaces both defaults during construction.
        /// </summary>
        private string _companyLogoWidth = "400";
        public string CompanyLogoWidth
        {
            get
            {
                return _companyLogoWidth;
            }
            set
            {
                _companyLogoWidth = value;
                OnPropertyChanged("CompanyLogoWidth");
            }
        }

        private string _companyLogoHeight = "auto";
        public string CompanyLogoHeight
        {
            get
            {
                return _companyLogoHeight;
            }
            set
            {
                _companyLogoHeight = value;
                OnPropertyChanged("CompanyLogoHeight");
            }
        }



        /// <summary>
        /// Select the company name and when ContactDirPage is shown the values for this
        /// company is pressent.
        /// </summary>
        public RelayCommand<CompanyContact> SelectCompany { get; private set; }

        private ParentWindow parent;
        public ParentWindow ThisParent
        {
            get { return parent; }
        }

        public MainWindow()
        {
            try
            {

                parent = Switcher.pageSwitcher;



                InitializeComponent();

                this.DataContext = this;


                // AddCompanies must run first, because calCButtonCompanies sizes the logos from
                // Companies.Count.
                AddCompanies();
                calCButtonCompanies();





                SelectCompany = new RelayCommand<CompanyContact>(SelectCompanyHandler);

            }
            catch (Exception ex)
            {
                // A missing appName setting formats as an empty name.
                string temp = string.Format("Could not start {0}.\r\n",
                    ConfigurationManager.AppSettings["appName"]);

                LoggingManager.log.Error(temp + "\t--- " + ex.Message);
                System.Windows.MessageBox.Show(temp + "See log file for more information",
                                                ConfigurationManager.AppSettings["appName"],
                                                MessageBoxButton.OK,
                                                MessageBoxImage.Error);
                System.Environment.Exit(0);
            }
        }

        private void SelectCompanyHandler(CompanyContact obj)
        {
            // The chosen company is stored on the shared parent before switching, so it is already
            // in place when the contact directory page is shown.
            ThisParent.CurrentCompanyForMultipleCompaniesLookup = obj;
            Switcher.Switch(Pages.ContactDirPage);
        }

        /// <summary>
        /// Company collection
        /// </summary>
        public ObservableCollection<CompanyContact> Companies
        {
            get
            {
                return _companies;
            }
            set
            {
                _companies = value;
                OnPropertyChanged("Companies");
            }
        }
        private ObservableCollection<CompanyContact> _companies = new ObservableCollection<CompanyContact>();

        /// <summary>
        /// Add the company that will be present
        /// </summary>
        private void AddCompanies()
        {
            // Adds to the existing collection rather than replacing it, so no Companies change
            // notification is raised; the bound list updates through the collection's own change
            // events.
            foreach (GarreNex.CompanyContact cmp in parent.Settings.Companies)
            {
                Companies.Add(cmp);
            }
        }
        private void calCButtonCompanies()
        {
            int numButtonSideMenu = Companies.Count;

            // With a single directory, one company gets a logo as wide as the primary screen with
            // automatic height; any other count, including zero, gets a fixed 400 by 100.
            if (!parent.Settings.IsMultipleDirectories)
            {
                if (numButtonSideMenu == 1)
                {
                    CompanyLogoWidth = Math.Floor(SystemParameters.PrimaryScreenWidth).ToString();
                    CompanyLogoHeight = "auto";
                }
                else
                {
                    CompanyLogoWidth = "400";
                    CompanyLogoHeight = "100";
                }

                return;
            }

            // Both margins come from the interface settings as text; a value that is not an
            // integer makes int.Parse throw, and the constructor's handler turns that into a
            // logged error and exit.
            int borderGridMargin = int.Parse(ThisParent.InterfaceSettings.CompanyLogoGridMargin);
            int borderMargin = int.Parse(ThisParent.InterfaceSettings.CompanyLogoMargin);

            // Each logo gets an equal share of the screen width, rounded down, after removing the
            // grid margin on both sides and every logo's own left and right margin. Example: width
            // 1920, grid margin 10, logo margin 5 and three companies give (1920 - 20 - 30) / 3 =
            // 623.33, so 623.
            double companyLogoWidth = Math.Floor((System.Windows.SystemParameters.PrimaryScreenWidth - 2 * borderGridMargin - 2 * borderMargin * numButtonSideMenu) / numButtonSideMenu);


            CompanyLogoWidth = companyLogoWidth.ToString();

            // The height is a third of the screen height left above the footer, less the same
            // margins. Example: height 1080 and footer 120 give 960 / 3 = 320, and with margins 10
            // and 5 that becomes 320 - 20 - 10 = 290.
            double tempMaxHeight = (System.Windows.SystemParameters.PrimaryScreenHeight - ThisParent.FooterTabRealPx) / 3;
            double companyLogoHeight = Math.Floor(tempMaxHeight - 2 * borderGridMargin - 2 * borderMargin);
            CompanyLogoHeight = companyLogoHeight.ToString();

            LoggingManager.log.Info(String.Format("calCButtonCompanies() width = {0}, height = {1}, numButtonSideMenu = {2}",
                                                  CompanyLogoWidth,
                                                  CompanyLogoHeight,
                                                    numButtonSideMenu));
        }

        /// <summary>
        /// ISwitchable member; this page ignores the state passed to it.
        /// </summary>
        public void UtilizeState(object state)
        {
        }
    }
}
