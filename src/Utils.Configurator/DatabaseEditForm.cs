using System.Windows.Forms;
using PelsaVik.Core.Util.Configuration;
using PelsaVik.Utils.Config.Properties;

namespace PelsaVik.Utils.Config
{
    /// <summary>
    /// The dialog that edits one database of the list.
    /// </summary>
    internal partial class DatabaseEditForm : Form
    {
        #region __ ctor __

        /// <summary>
        /// Initializes a new instance of the DatabaseEditForm class.
        /// </summary>
        /// <param name="context">The database shown for editing.</param>
        internal DatabaseEditForm(FilesConfiguration.DatabaseContextConfiguration context)
        {
            InitializeComponent();

            Text = Resources.IDS_EDIT_FORM_DESCRIPTION;
            lblDescription.Text = Resources.IDS_DATABASE_DESCR_LABEL;
            lblDatabaseName.Text = Resources.IDS_DATABASE_NAME_LABEL;
            lblServerName.Text = Resources.IDS_SQL_SERVER_NAME_LABEL;
            lblFailoverPartner.Text = Resources.IDS_FAILOVER_PARTNER;
            txtDescription.Text = context.Description;
            txtDatabaseName.Text = context.DatabaseName;
            txtServerName.Text = context.ServerName;
            txtFailoverPartner.Text = context.FailoverPartner;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the database as edited.
        /// </summary>
        internal FilesConfiguration.DatabaseContextConfiguration Context
        {
            get
            {
                return new FilesConfiguration.DatabaseContextConfiguration
                {
                    Description = txtDescription.Text.Trim(),
                    DatabaseName = txtDatabaseName.Text.Trim(),
                    ServerName = txtServerName.Text.Trim(),
                    FailoverPartner = txtFailoverPartner.Text.Trim()
                };
            }
        }

        #endregion
    }
}
