/*
 * Lets the user pick a product, shows that product's current license state, and activates a typed
 * license key without blocking the window. The constructor fills the product combo from
 * globalVar.dictphysicalProducts and may preselect the product named by the first command-line
 * argument. Each selection change pushes the chosen name into globalVar's setters and then calls
 * loadProductLicense, which points LexActivator at that product's file and ID and reports whether
 * the license is genuine. Clicking Activate stores the key and metadata, then bgWorker runs the
 * activation; DoWork leaves its result in two fields that RunWorkerCompleted reads back on the UI
 * thread.
 */
using Cryptlex;
using System;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Linq;

namespace onlineactivator
{
    public partial class activator : Form
    {
        /// <summary>
        /// Marks that DoWork caught an exception, so the completion handler shows errStringStatus
        /// instead of a numeric status code.
        /// </summary>
        private const int GenericErrorStatus = -511;

        /// <summary>
        /// Written by bgWorker_DoWork on the worker thread and read only in
        /// bgWorker_RunWorkerCompleted, after DoWork has finished.
        /// </summary>
        private int validateStatus;
        private string errStringStatus;
        private List<Item> _items;
        public List<Item> Items
        {
            get { return _items; }
            set { _items = value; }
        }
        private enum LabelStatus { Error, Success };

        private void loadProductSource()
        {
            _items = new List<Item>();
            foreach (var item in globalVar.dictphysicalProducts)
            {
                 // Text and Value both take the dictionary value, so the combo shows and returns
                 // the same string and the dictionary keys are not used.
                 _items.Add(new Item
                {        
                    Text = item.Value,
                    Value = item.Value
                });
            }
            cbProducts.DataSource = _items;
            cbProducts.DisplayMember = "Text";
            cbProducts.ValueMember = "Value";
            // Binding selects the first product; clear it so nothing is preselected.
            cbProducts.SelectedIndex = -1;
            // Subscribed only after the index is cleared to -1; otherwise the handler would run
            // with a null SelectedValue and its ToString call would throw.
            cbProducts.SelectedValueChanged += cbProducts_SelectedIndexChanged;
        }

        public activator(string[] args)
        {
            InitializeComponent();
            loadProductSource();
            if(args.Length == 0)
            {
                return;
            }
            // The first argument must match one product value exactly. Setting SelectedValue fires
            // the selection handler, which also loads and shows that product's license status.
            if (globalVar.dictphysicalProducts.Any(a => a.Value == args[0]))
            {
                cbProducts.SelectedValue = (_items.Find(a => a.Value == args[0])).Value;

            }
            else
            {
                MessageBox.Show("false param configuration!", "Error found", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }


        /// <summary>
        /// Red text for errors, green for success; the label is made visible because the designer
        /// starts it hidden.
        /// </summary>
        private void setlblStatus(LabelStatus lblStatus, string text)
        {
            if (lblStatus == LabelStatus.Error)
                this.lblStatus.ForeColor = System.Drawing.Color.Red;
            else
                this.lblStatus.ForeColor = System.Drawing.Color.Green;

            this.lblStatus.Text = text;
            this.lblStatus.Visible = true;
        }

        /// <summary>
        /// The product file and ID must be set before the key is read or the license checked. Any
        /// status other than the four listed, including an unknown one, is reported as not
        /// activated.
        /// </summary>
        private void loadProductLicense()
        {
            try
            {

                LexActivator.SetProductFile(globalVar.cryptlexProductDatPath);
                LexActivator.SetProductId(globalVar.cryptlexProductID, LexActivator.PermissionFlags.LA_USER);
                int ret;
                var key = LexActivator.GetLicenseKey();
                ret = LexActivator.IsLicenseGenuine();
                if (ret == LexStatusCodes.LA_OK)
                {
                    setlblStatus(LabelStatus.Success, "Product Genuine: " + key);
                }
                else if (ret == LexStatusCodes.LA_EXPIRED)
                {

                    setlblStatus(LabelStatus.Error, "Product was genuinely activated, but license validity has expired!:\n " + key);

                }
                else if (ret == LexStatusCodes.LA_SUSPENDED)
                {

                    setlblStatus(LabelStatus.Error, "Product was genuinely activated, but it is suspended!:\n " + key);

                }
                else if (ret == LexStatusCodes.LA_GRACE_PERIOD_OVER)
                {

                    setlblStatus(LabelStatus.Error, "Product was genuinely activated, but grace period is over!:\n " + key);

                }
                else
                {

                    setlblStatus(LabelStatus.Error, "Product is not activated!");
                }


            }
            catch (LexActivatorException ex)
            {
                setlblStatus(LabelStatus.Error, "Error : " + ex.ToString());
            }
            catch (Exception ex)
            {
                setlblStatus(LabelStatus.Error, "Error : " + ex.ToString());
            }
        }
        private void Activator_Load(object sender, EventArgs e)
        {

        }

        private void btnActivate_Click(object sender, EventArgs e)
        {


            try
            {
                // Hides the previous result so an earlier message is not left showing while a new
                // activation runs.
                lblStatus.Visible = false;
                if (string.IsNullOrWhiteSpace(tbLicenseNo.Text))
                {
                    setlblStatus(LabelStatus.Error, "Please enter license number !! ");
                    return;
                }
                LexActivator.SetLicenseKey(tbLicenseNo.Text.Trim());
                LexActivator.SetActivationMetadata("COMPUTER_NAME", System.Net.Dns.GetHostName());
                // If an activation is already running, this click starts no second one.
                if (!bgWorker.IsBusy)
                {
                    lblConnect.Visible = true;
                    pgbConnect.Show();
                    bgWorker.RunWorkerAsync();
                }
            }
            catch (LexActivatorException ex)
            {
                setlblStatus(LabelStatus.Error, "Error : " + ex.ToString());
            }
            catch (Exception ex)
            {
                setlblStatus(LabelStatus.Error, "Error : " +  ex.ToString());
            }


        }

        private void bgWorker_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            try
            {
                // Exceptions are caught here so the completion handler always gets a status to
                // show, either the library's code or GenericErrorStatus.
                validateStatus = LexActivator.ActivateLicense();
            }
            catch (Exception ex)
            {
                validateStatus = GenericErrorStatus;
                errStringStatus = ex.ToString();
            }
        }

        private void bgWorker_ProgressChanged(object sender, System.ComponentModel.ProgressChangedEventArgs e)
        {

        }

        private void bgWorker_RunWorkerCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
        {
            lblConnect.Visible = false;
            pgbConnect.Visible = false;
            // Any code not matched below is shown as a raw number; for example, a status of 5
            // produces "Error activating new license, status code: 5".
            if (validateStatus == LexStatusCodes.LA_OK)
            {
                setlblStatus(LabelStatus.Success, "Successfully activate license");

            }
            else
            if (validateStatus == LexStatusCodes.LA_EXPIRED)
            {
                setlblStatus(LabelStatus.Error, "License already expired!");
            }
            else
            if (validateStatus == LexStatusCodes.LA_SUSPENDED)
            {
                setlblStatus(LabelStatus.Error, "License already suspended!");
            }
            else
            if (validateStatus == GenericErrorStatus)
            {
                setlblStatus(LabelStatus.Error, "Error activating new license, status code: " + errStringStatus);
            }
            else
            {
                setlblStatus(LabelStatus.Error, "Error activating new license, status code: " + validateStatus);
            }
        }

        private void cbProducts_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The same selected string is passed to both setProductName and setProductTypeID. The
            // window title then becomes productName, " : ", appName.
            globalVar.setProductName(cbProducts.SelectedValue.ToString());
            globalVar.setProductTypeID(cbProducts.SelectedValue.ToString());
            globalVar.setCryptlextProductName();
            
            globalVar.setCryptlexProductID();
            globalVar.setCryptlexProductDatPath();
            this.Text = globalVar.productName + " : " + globalVar.appName;

            loadProductLicense();
        }

        /// <summary>
        /// The property names must match the DisplayMember and ValueMember strings set in
        /// loadProductSource, or the combo binding breaks.
        /// </summary>
        public class Item
        {
            public string Value { get; set; }
            public string Text { get; set; }
        }// end class Item
    }
}
