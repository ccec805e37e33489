/*
 * Windows Forms editor for one product's configuration. LoadFolder checks a chosen folder through
 * a Configurator, fills the path, IIS, security, sign-in and option controls and the database list
 * from it and its registry key, then clears the change flag. The list is edited through
 * DatabaseEditForm, and ToContext and CreateItem turn rows into contexts and back.
 * SaveConfiguration turns the controls back into arguments for the same Configurator, then stores
 * the database order from the list's row order. The shared _isChanged flag is set by the edit
 * handlers and cleared by a load or a successful save; it decides whether closing asks for
 * confirmation.
 */
using System;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Security;
using System.Windows.Forms;
using PelsaVik.Core.Util.Configuration;
using PelsaVik.Utils.Config.Properties;

namespace PelsaVik.Utils.Config
{
    /// <summary>
    /// The main window: loads the configuration of an installation folder, lets the user change it and saves it through the Configurator.
    /// </summary>
    public partial class ConfigUtil : Form
    {
        #region Fields

        /// <summary>
        /// Fixed for the window's life: it picks the title, and in BOSS mode only it makes a
        /// successful save also update performance counter access.
        /// </summary>
        private readonly Configurator.Mode _mode;
        /// <summary>
        /// One sorter is reused across column clicks, so it remembers the last column and direction
        /// that the next click toggles.
        /// </summary>
        private readonly ListViewColumnSorter _sorter = new ListViewColumnSorter();

        /// <summary>The configurator of the loaded folder, null until a valid folder is chosen.</summary>
        private Configurator _configurator;

        /// <summary>Whether the user changed something since the last load or save.</summary>
        private bool _isChanged;

        /// <summary>The algorithm suite saved for the loaded folder, which the window does not show and saves again as it is.</summary>
        private SecurityAlgorithmSuite _algorithmSuite = SecurityAlgorithmSuite.Default;

        #endregion

        #region __ ctor __

        /// <summary>
        /// Initializes a new instance of the ConfigUtil class.
        /// </summary>
        /// <param name="mode">The product that the window configures.</param>
        public ConfigUtil(Configurator.Mode mode)
        {
            InitializeComponent();

            _mode = mode;
            Text = GetApplicationName(mode);
            Icon = Resources.poly_yellow;
            lblPath.Text = Resources.IDS_SELECT_PATH;
            grpDatabases.Text = Resources.IDS_DATABASE_LIST_DESCRIPTION;
            colDescription.Text = Resources.IDS_DATABASE_DESCR_LABEL;
            colDatabaseName.Text = Resources.IDS_DATABASE_NAME_LABEL;
            colServerName.Text = Resources.IDS_SQL_SERVER_NAME_LABEL;
            colFailoverPartner.Text = Resources.IDS_FAILOVER_PARTNER;
            lblIIS.Text = Resources.IDS_IIS_DESCRIPTION;
            // The combo holds the boxed SecurityMode values themselves, so LoadFolder can select
            // by the enum value and SaveConfiguration can cast SelectedItem straight back.
            cmbSecurityMode.Items.AddRange(Enum.GetValues(typeof(SecurityMode)).Cast<object>().ToArray());
        }

        #endregion

        #region Load and save

        /// <summary>
        /// Checks the installation folder and shows the configuration saved for it.
        /// </summary>
        /// <param name="path">The installation folder.</param>
        /// <returns>false when the folder is not valid; then nothing is loaded.</returns>
        internal bool LoadFolder(string path)
        {
            // The new configurator is kept only after IsPathValid passes, so an invalid choice
            // leaves the previously loaded folder, fields and list as they were.
            var configurator = new Configurator(path, _mode);

            if (!configurator.IsPathValid(out string message))
            {
                ShowWarning(message);
                return false;
            }

            _configurator = configurator;
            txtPath.Text = path;
            txtIIS.Text = configurator.GetIISAddress();
            cmbSecurityMode.SelectedItem = configurator.GetBossSecurityMode();
            // The combo index is the enum value minus one, so enum value 1 shows as the first
            // entry; SaveConfiguration and cmbAuthType_SelectedIndexChanged add the one back.
            cmbAuthType.SelectedIndex = (int)configurator.GetBOSSAuthenticationType() - 1;
            txtTenantId.Text = configurator.OwinTenantID;
            txtClientId.Text = configurator.OwinClientID;
            txtRedirectUri.Text = configurator.OwinRedirectUri;

            // The registry key is disposed once the list and options are read; it may be null,
            // which is why the value names fall back to an empty array below.
            using (var root = configurator.GetApplicationConfigurationUtilityRegistryKey(false))
            {
                // Removing the sorter left by an earlier column click keeps the rows in the order
                // the configurator returns them, which is the order a later save writes back.
                lvDatabases.ListViewItemSorter = null;
                lvDatabases.Items.Clear();

                foreach (var context in configurator.CreateConfigurationFromDatabaseContext(root))
                {
                    lvDatabases.Items.Add(CreateItem(context));
                }

                var valueNames = root?.GetValueNames() ?? new string[0];
                var element = configurator.GetConfigurationElement(root, valueNames);
                // Kept in the field because no control shows it, so a save passes it back
                // unchanged.
                _algorithmSuite = configurator.GetSecurityAlgorithm(root, valueNames);
                cmbLanguage.Text = element.Language;
                chkBypassLogin.Checked = element.BypassLogin;
                chkShowUserCount.Checked = element.ShowUserCount;
                chkTimeTrackModule.Checked = element.TimeTrackModule;
            }

            // Cleared after every control is filled, so the values just loaded count as unchanged
            // even if filling the controls raised change handlers.
            _isChanged = false;
            return true;
        }

        /// <summary>
        /// Saves the configuration shown into the files of the loaded folder and into the registry, and the order of the databases.
        /// </summary>
        /// <returns>true when it was saved.</returns>
        /// <exception cref="ArgumentException">The IIS host or port is empty, or the list of databases is empty.</exception>
        internal bool SaveConfiguration()
        {
            // No folder has been loaded, so there is nothing to save to.
            if (_configurator == null)
            {
                return false;
            }

            // Rows are read in their on-screen order, which after sorting or dragging is the order
            // stored by SaveDataBaseOrder.
            var configuration = lvDatabases.Items.Cast<ListViewItem>().Select(ToContext).ToList();
            var authType = (Configurator.BOSSAuthType)(cmbAuthType.SelectedIndex + 1);
            var element = new DatabaseContextConfig.ElementsConfig
            {
                Language = cmbLanguage.Text,
                ActiveDirectoryAuthentication = authType == Configurator.BOSSAuthType.ActiveDirectory,
                BypassLogin = chkBypassLogin.Checked,
                ShowUserCount = chkShowUserCount.Checked,
                TimeTrackModule = chkTimeTrackModule.Checked
            };

            // Because of the &&, the database order is written only when the files and registry
            // were saved; a false from either call makes the result false.
            var isSaved = _configurator.SaveConfiguration(configuration, txtIIS.Text, (SecurityMode)cmbSecurityMode.SelectedItem, _algorithmSuite,
                                                          element, authType, txtTenantId.Text, txtClientId.Text, txtRedirectUri.Text, null, null, null, true)
                       && _configurator.SaveDataBaseOrder(configuration.Select(c => c.Description).ToList());

            // Clears the flag only on success; a failed save leaves the pending changes marked, so
            // closing still asks.
            _isChanged &= !isSaved;
            return isSaved;
        }

        /// <summary>
        /// Gives the BOSS application pool access to the performance counters when the user count is shown, and takes it away when not.
        /// </summary>
        /// <param name="isShowUserCount">Whether the user count is shown.</param>
        private void SetPerformanceCountersAccess(bool isShowUserCount)
        {
            // Each step below warns on failure but carries on, so one failed permission change
            // does not stop the others.
            var poolName = ConfiguratorPerfCounters.GetBOSSApplicationPoolName();

            if (string.IsNullOrEmpty(poolName))
            {
                ShowWarning(Resources.IDS_FAILED_GET_BOSS_APP_POOL_NAME);
                return;
            }

            var perfCounters = new ConfiguratorPerfCounters(poolName);

            if (isShowUserCount)
            {
                if (!perfCounters.SetPermissionsToConfigDirectory())
                {
                    ShowWarning(string.Format(Resources.IDS_FAILED_SET_DIRECTORY_PERMISSIONS, poolName));
                }

                var result = perfCounters.ModifyAppPoolAccountToPerformanceMonitorUsersGroup(ModifyGroupOperation.Add);

                // Added and Exists both mean the account ends up in the group; any other result is
                // reported.
                if (result != ModifyGroupResult.Added && result != ModifyGroupResult.Exists)
                {
                    ShowWarning(string.Format(Resources.IDS_fAILED_ADD_GROUP_MEMBERSHIP, poolName));
                }
            }
            else
            {
                if (!perfCounters.RemovePermissionsToConfigDirectory())
                {
                    ShowWarning(string.Format(Resources.IDS_FAILED_REMOVE_DIRECTORY_PERMISSIONS, poolName));
                }

                var result = perfCounters.ModifyAppPoolAccountToPerformanceMonitorUsersGroup(ModifyGroupOperation.Remove);

                // Removed and NotExists both mean the account ends up outside the group; any other
                // result is reported.
                if (result != ModifyGroupResult.Removed && result != ModifyGroupResult.NotExists)
                {
                    ShowWarning(string.Format(Resources.IDS_fAILED_REMOVE_GROUP_MEMBERSHIP, poolName));
                }
            }
        }

        #endregion

        #region Event handlers

        private void btnBrowse_Click(object sender, EventArgs e)
        {
            // The dialog starts at the current folder; LoadFolder shows its own warning when the
            // picked folder is not valid.
            using (var dialog = new FolderBrowserDialog { Description = Resources.IDS_SELECT_PATH_DIALOG_CAPT, SelectedPath = txtPath.Text })
            {
                if (dialog.ShowDialog(this) == DialogResult.OK)
                {
                    LoadFolder(dialog.SelectedPath);
                }
            }
        }

        private void btnAdd_Click(object sender, EventArgs e)
        {
            // A blank context opens the edit dialog empty; the row is added only if the user
            // confirms.
            AddItem(new FilesConfiguration.DatabaseContextConfiguration());
        }

        private void btnEdit_Click(object sender, EventArgs e)
        {
            var item = SelectedItem;

            if (item != null)
            {
                using (var form = new DatabaseEditForm(ToContext(item)))
                {
                    if (form.ShowDialog(this) == DialogResult.OK)
                    {
                        // Replacing the row at the same index keeps its position in the list, and
                        // so in the saved database order.
                        lvDatabases.Items[item.Index] = CreateItem(form.Context);
                        _isChanged = true;
                    }
                }
            }
        }

        private void btnCopy_Click(object sender, EventArgs e)
        {
            var item = SelectedItem;

            if (item != null)
            {
                MessageBox.Show(this, Resources.IDS_COPY_WARNING, Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
                // The copy opens in the edit dialog and is appended only when confirmed; the
                // original row is left as it is.
                AddItem(ToContext(item));
            }
        }

        private void btnDelete_Click(object sender, EventArgs e)
        {
            var item = SelectedItem;

            if (item != null && MessageBox.Show(this, string.Format(Resources.IDS_DELETE_CONFIRM, item.Text), Text,
                                                MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
            {
                lvDatabases.Items.Remove(item);
                _isChanged = true;
            }
        }

        private void btnSave_Click(object sender, EventArgs e)
        {
            try
            {
                var isSaved = SaveConfiguration();

                // Performance counter access follows the user count option only in BOSS mode and
                // only after a successful save.
                if (isSaved && _mode == Configurator.Mode.BOSS)
                {
                    SetPerformanceCountersAccess(chkShowUserCount.Checked);
                }

                MessageBox.Show(this, isSaved ? Resources.IDS_SAVE_SUCCESS : Resources.IDS_SAVE_IS_NOT_SUCCESS, Text,
                                MessageBoxButtons.OK, isSaved ? MessageBoxIcon.Information : MessageBoxIcon.Error);
            }
            catch (ArgumentException ex)
            {
                ErrorHandling.LogException(this, ex);
            }
        }

        private void btnClose_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void lvDatabases_ColumnClick(object sender, ColumnClickEventArgs e)
        {
            // Clicking the column that is already ascending flips it to descending; any other
            // click sorts ascending. Example: with column 2 ascending, a click on column 2 gives
            // descending, then a click on column 0 gives ascending on column 0.
            _sorter.Order = (e.Column == _sorter.SortColumn && _sorter.Order == SortOrder.Ascending) ? SortOrder.Descending : SortOrder.Ascending;
            _sorter.SortColumn = e.Column;
            lvDatabases.ListViewItemSorter = _sorter;
            lvDatabases.Sort();
            // Sorting changes the row order, which is saved as the database order, so it counts as
            // a change.
            _isChanged = true;
        }

        private void lvDatabases_DragDrop(object sender, DragEventArgs e)
        {
            // A drop can reorder rows, which changes the saved database order.
            _isChanged = true;
        }

        private void cmbAuthType_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The tenant, client and redirect fields apply only to the MS_EntraID type, so they
            // are enabled only when the index plus one equals that enum value.
            txtTenantId.Enabled = txtClientId.Enabled = txtRedirectUri.Enabled =
                cmbAuthType.SelectedIndex + 1 == (int)Configurator.BOSSAuthType.MS_EntraID;
            _isChanged = true;
        }

        private void OnValueChanged(object sender, EventArgs e)
        {
            _isChanged = true;
        }

        private void ConfigUtil_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Closing is cancelled only when there are unsaved changes and the user does not
            // answer Yes.
            e.Cancel = _isChanged && MessageBox.Show(this, Resources.IDS_CONFIRM_EXIT, Text, MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes;
        }

        #endregion

        #region Helpers

        private ListViewItem SelectedItem
        {
            get
            {
                // Only the first selected row is used; the result is null when nothing is
                // selected, which the button handlers treat as nothing to do.
                return lvDatabases.SelectedItems.Count > 0 ? lvDatabases.SelectedItems[0] : null;
            }
        }

        private void AddItem(FilesConfiguration.DatabaseContextConfiguration context)
        {
            using (var form = new DatabaseEditForm(context))
            {
                if (form.ShowDialog(this) == DialogResult.OK)
                {
                    lvDatabases.Items.Add(CreateItem(form.Context));
                    _isChanged = true;
                }
            }
        }

        private static ListViewItem CreateItem(FilesConfiguration.DatabaseContextConfiguration context)
        {
            // The sub-item order here must match the indexes ToContext reads, or rows would
            // round-trip with their fields swapped.
            return new ListViewItem(new[] { context.Description, context.DatabaseName, context.ServerName, context.FailoverPartner });
        }

        private static FilesConfiguration.DatabaseContextConfiguration ToContext(ListViewItem item)
        {
            return new FilesConfiguration.DatabaseContextConfiguration
            {
                Description = item.SubItems[0].Text,
                DatabaseName = item.SubItems[1].Text,
                ServerName = item.SubItems[2].Text,
                FailoverPartner = item.SubItems[3].Text
            };
        }

        private void ShowWarning(string message)
        {
            MessageBox.Show(this, message, Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
        }

        private static string GetApplicationName(Configurator.Mode mode)
        {
            switch (mode)
            {
                case Configurator.Mode.BOSS:
                    return Resources.IDS_BOSS_APPLICATION_NAME;
                case Configurator.Mode.KPI:
                    return Resources.IDS_KPI_APPLICATION_NAME;
                case Configurator.Mode.PAP:
                    return Resources.IDS_PAP_APPLICATION_NAME;
                default:
                    // Modes without their own name, such as ProActLite, fall back to the generic
                    // title.
                    return Resources.IDS_PL;
            }
        }

        #endregion
    }
}
