/*
 * Sizes and wires the column of navigation buttons. When loaded, it hands the language menu grid
 * to the shared view model, works out a button height from the available height and the number of
 * buttons the settings enable, sets its own width, then binds each button's IsEnabled to flags on
 * Switcher.pageSwitcher. The control's Name decides which page it sits on, and so which button is
 * disabled outright and which flags govern the rest. The view model is a shared singleton, so
 * every instance of this control writes the same BtnHeight.
 */
using GarreNex.Data;
using System;
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using System.Diagnostics;


namespace GarreNex
{
    /// <summary>
    /// Interaction logic for SelectionButtons.xaml
    /// </summary>
    public partial class SelectionButtons : UserControl
    {

        public SelectionButtons()
        {
            InitializeComponent();

            // The DataContext is the single SelectionButtonViewModel from SubMenuViewModelContext,
            // so all instances of this control on different pages bind to the same object.
            DataContext = SubMenuViewModelContext.SelectionButtonVM;
            // Sizing waits for Loaded because dockSelection.ActualHeight is still zero before
            // layout has run.
            Loaded += SelectionButtons_Loaded;

        }

        private void SelectionButtons_Loaded(object sender, RoutedEventArgs e)
        {
            SubMenuViewModelContext.SelectionButtonVM.HostLanguageMenu(grdLanguageMenu);
                   
            // Registration counts as two buttons (Register and Checkout), the search directory as
            // one, and each configured contact as one.
            int btnReg = Switcher.pageSwitcher.Settings.ShowRegistration ? 2 : 0; // 2 register and Appointment Checkout
            double height = this.dockSelection.ActualHeight;
            int btnSearch = Switcher.pageSwitcher.Settings.ShowSearchDir ? 1 : 0;
            int nButtons = Switcher.pageSwitcher.Settings.SettingContacts.Count + btnSearch + btnReg;
            // Each button takes 20 units of margin and the rest is split evenly. Example:
            // ActualHeight 600 with registration, search and 3 contacts gives nButtons 6 and (600
            // - 120) / 6 = 80, inside the clamp below.
            double btnHeight = (height - nButtons * 20) / nButtons; // 20 - margin of button
            // Clamped to 35..100: with 20 buttons on a 600-high dock, (600 - 400) / 20 = 10 is
            // raised to 35. With nButtons zero and a positive height, the double division gives
            // Infinity, which the next line turns into 100.
            btnHeight =  btnHeight > 35 ? btnHeight : 35;
            btnHeight = btnHeight > 100 ? 100 : btnHeight;
            SubMenuViewModelContext.SelectionButtonVM.BtnHeight = btnHeight;
            if (Switcher.pageSwitcher.Settings.IsMultipleDirectories)
            {
                // Only in multiple-directory mode, with no buttons and no language flags, is the
                // main window copy collapsed to width 0; that early return also skips the logging
                // and the IsEnabled bindings.
                if (nButtons == 0 && LanguageManager.Flags.Count == 0)
                {
                    if (Switcher.pageSwitcher.Settings.IsMultipleDirectories && this.Name=="SelectionButtonsGridMainWindow")
                    {
                        this.Width = 0;
                        return;
                    }
                    else
                    {
                        this.Width = SystemParameters.PrimaryScreenWidth / 3;
                    }
                   
                    
                    
                }
                else
                {
                    this.Width = SystemParameters.PrimaryScreenWidth / 3;

                }
            }
            else
            {
                this.Width = SystemParameters.PrimaryScreenWidth / 3;
    }

            LoggingManager.log.Debug(string.Format("SelectionButtons_Loaded nButton = {0}", nButtons));
            LoggingManager.log.Debug("SelectionButtons_Loaded dockSelection.ActualHeight = " + this.dockSelection.ActualHeight.ToString());

            bindingButton();
           
        }
   

        private void ScrollViewer_ManipulationBoundaryFeedback(object sender, ManipulationBoundaryFeedbackEventArgs e)
        {
            // Marking the event handled stops WPF from shifting the window when a touch pan
            // reaches the end of the scroll range.
            e.Handled = true;
        }
        /// <summary>
        /// Walks up the visual tree one parent at a time and returns the nearest ancestor of type
        /// T, or null once the root is passed without a match; the child itself is never tested.
        /// </summary>
        private T FindParent<T>(DependencyObject child) where T : DependencyObject
        {
            //get parent item
            DependencyObject parentObject = VisualTreeHelper.GetParent(child);

            //we've reached the end of the tree
            if (parentObject == null)
                return null;

            //check if the parent matches the type we're looking for
            T parent = parentObject as T;
            if (parent != null)
                return parent;

            //use recursion to proceed with next level
            return FindParent<T>(parentObject);
        }
       
        #region Private methods
        /// <summary>
        /// Chooses IsEnabled bindings by this control's Name: SelectionButtonsGridMainWindow,
        /// SelectionButtonsGridContactDir, or any other name, which is treated as the receptionist
        /// page. All bindings are one-way from Switcher.pageSwitcher, so the buttons follow its
        /// property changes.
        /// </summary>
        private void bindingButton()
        {
            // CanAccessGraph gates Register and Checkout on the two sub-pages; it is built up
            // front but only used outside the main window branch.
            var bindingConditionUsing = new Binding();
            bindingConditionUsing.Source = Switcher.pageSwitcher;
            bindingConditionUsing.Path = new PropertyPath("CanAccessGraph");
            bindingConditionUsing.Mode = BindingMode.OneWay;
            bindingConditionUsing.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;

            if (this.Name == "SelectionButtonsGridMainWindow") // in main window
            {
                var bindingBtnCallReception = new Binding();
                bindingBtnCallReception.Source = Switcher.pageSwitcher;
                bindingBtnCallReception.Path = new PropertyPath("CanMakeCalls");
                bindingBtnCallReception.Mode = BindingMode.OneWay;
                bindingBtnCallReception.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;



                var bindingSearchContact = new Binding();
                bindingSearchContact.Source = Switcher.pageSwitcher;
                bindingSearchContact.Path = new PropertyPath("CanClickSearch");
                bindingSearchContact.Mode = BindingMode.OneWay;
                bindingSearchContact.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;

                // On the main window one CanClickSearch binding drives three buttons, while
                // ReceptionCall follows CanMakeCalls.
                BindingOperations.SetBinding(this.VisitingContacts, Button.IsEnabledProperty, bindingSearchContact);
                BindingOperations.SetBinding(this.ReceptionCall, Button.IsEnabledProperty, bindingBtnCallReception);
                BindingOperations.SetBinding(this.Register, Button.IsEnabledProperty, bindingSearchContact);
                BindingOperations.SetBinding(this.Checkout, Button.IsEnabledProperty, bindingSearchContact);
            }
            else
            {

                if (this.Name == "SelectionButtonsGridContactDir")// in contact directory tab have only receptionist button
                {
                    // Here VisitingContacts is fixed off with a local value, and ReceptionCall
                    // follows IsEnableLyncFunctionButton.
                    VisitingContacts.IsEnabled = false;
                    var bindingLyncFunctionButtonn = new Binding();
                    bindingLyncFunctionButtonn.Source = Switcher.pageSwitcher;
                    bindingLyncFunctionButtonn.Path = new PropertyPath("IsEnableLyncFunctionButton");
                    bindingLyncFunctionButtonn.Mode = BindingMode.OneWay;
                    bindingLyncFunctionButtonn.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
                    // High trace level makes WPF write detailed diagnostics for this binding to
                    // the trace output.
                    PresentationTraceSources.SetTraceLevel(bindingLyncFunctionButtonn, PresentationTraceLevel.High);
                    BindingOperations.SetBinding(this.ReceptionCall, Button.IsEnabledProperty, bindingLyncFunctionButtonn);
                    BindingOperations.SetBinding(this.Register, Button.IsEnabledProperty, bindingConditionUsing);
                    BindingOperations.SetBinding(this.Checkout, Button.IsEnabledProperty, bindingConditionUsing);

                }
                else // 3 element in the receptionist tab
                {
                    // In this branch ReceptionCall is fixed off instead, and VisitingContacts
                    // follows IsEnableLyncFunctionButton.
                    ReceptionCall.IsEnabled = false;
                    var bindingLyncFunctionButtonn = new Binding();
                    bindingLyncFunctionButtonn.Source = Switcher.pageSwitcher;
                    bindingLyncFunctionButtonn.Path = new PropertyPath("IsEnableLyncFunctionButton");
                    bindingLyncFunctionButtonn.Mode = BindingMode.OneWay;
                    bindingLyncFunctionButtonn.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;

                    PresentationTraceSources.SetTraceLevel(bindingLyncFunctionButtonn, PresentationTraceLevel.High);
                    BindingOperations.SetBinding(this.VisitingContacts, Button.IsEnabledProperty, bindingLyncFunctionButtonn);
                    BindingOperations.SetBinding(this.Register, Button.IsEnabledProperty, bindingConditionUsing);
                    BindingOperations.SetBinding(this.Checkout, Button.IsEnabledProperty, bindingConditionUsing);

                }

            }
              
        }



        #endregion
    }
}
