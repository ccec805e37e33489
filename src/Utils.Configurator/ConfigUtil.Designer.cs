namespace PelsaVik.Utils.Config
{
    partial class ConfigUtil
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.lblPath = new System.Windows.Forms.Label();
            this.txtPath = new System.Windows.Forms.TextBox();
            this.btnBrowse = new System.Windows.Forms.Button();
            this.grpDatabases = new System.Windows.Forms.GroupBox();
            this.lvDatabases = new PelsaVik.Utils.Config.ListViewEx();
            this.colDescription = new System.Windows.Forms.ColumnHeader();
            this.colDatabaseName = new System.Windows.Forms.ColumnHeader();
            this.colServerName = new System.Windows.Forms.ColumnHeader();
            this.colFailoverPartner = new System.Windows.Forms.ColumnHeader();
            this.btnAdd = new System.Windows.Forms.Button();
            this.btnEdit = new System.Windows.Forms.Button();
            this.btnCopy = new System.Windows.Forms.Button();
            this.btnDelete = new System.Windows.Forms.Button();
            this.lblIIS = new System.Windows.Forms.Label();
            this.txtIIS = new System.Windows.Forms.TextBox();
            this.lblSecurityMode = new System.Windows.Forms.Label();
            this.cmbSecurityMode = new System.Windows.Forms.ComboBox();
            this.lblAuthType = new System.Windows.Forms.Label();
            this.cmbAuthType = new System.Windows.Forms.ComboBox();
            this.lblTenantId = new System.Windows.Forms.Label();
            this.txtTenantId = new System.Windows.Forms.TextBox();
            this.lblClientId = new System.Windows.Forms.Label();
            this.txtClientId = new System.Windows.Forms.TextBox();
            this.lblRedirectUri = new System.Windows.Forms.Label();
            this.txtRedirectUri = new System.Windows.Forms.TextBox();
            this.lblLanguage = new System.Windows.Forms.Label();
            this.cmbLanguage = new System.Windows.Forms.ComboBox();
            this.chkBypassLogin = new System.Windows.Forms.CheckBox();
            this.chkShowUserCount = new System.Windows.Forms.CheckBox();
            this.chkTimeTrackModule = new System.Windows.Forms.CheckBox();
            this.btnSave = new System.Windows.Forms.Button();
            this.btnClose = new System.Windows.Forms.Button();
            this.grpDatabases.SuspendLayout();
            this.SuspendLayout();
            // 
            // lblPath
            // 
            this.lblPath.AutoSize = true;
            this.lblPath.Location = new System.Drawing.Point(12, 15);
            this.lblPath.Name = "lblPath";
            // 
            // txtPath
            // 
            this.txtPath.Location = new System.Drawing.Point(130, 12);
            this.txtPath.Name = "txtPath";
            this.txtPath.ReadOnly = true;
            this.txtPath.Size = new System.Drawing.Size(440, 20);
            this.txtPath.TabIndex = 0;
            // 
            // btnBrowse
            // 
            this.btnBrowse.Location = new System.Drawing.Point(576, 10);
            this.btnBrowse.Name = "btnBrowse";
            this.btnBrowse.Size = new System.Drawing.Size(36, 23);
            this.btnBrowse.TabIndex = 1;
            this.btnBrowse.Text = "...";
            this.btnBrowse.UseVisualStyleBackColor = true;
            this.btnBrowse.Click += new System.EventHandler(this.btnBrowse_Click);
            // 
            // grpDatabases
            // 
            this.grpDatabases.Controls.Add(this.lvDatabases);
            this.grpDatabases.Controls.Add(this.btnAdd);
            this.grpDatabases.Controls.Add(this.btnEdit);
            this.grpDatabases.Controls.Add(this.btnCopy);
            this.grpDatabases.Controls.Add(this.btnDelete);
            this.grpDatabases.Location = new System.Drawing.Point(12, 42);
            this.grpDatabases.Name = "grpDatabases";
            this.grpDatabases.Size = new System.Drawing.Size(600, 210);
            this.grpDatabases.TabIndex = 2;
            this.grpDatabases.TabStop = false;
            // 
            // lvDatabases
            // 
            this.lvDatabases.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.colDescription,
            this.colDatabaseName,
            this.colServerName,
            this.colFailoverPartner});
            this.lvDatabases.FullRowSelect = true;
            this.lvDatabases.HideSelection = false;
            this.lvDatabases.Location = new System.Drawing.Point(9, 20);
            this.lvDatabases.MultiSelect = false;
            this.lvDatabases.Name = "lvDatabases";
            this.lvDatabases.Size = new System.Drawing.Size(495, 180);
            this.lvDatabases.TabIndex = 0;
            this.lvDatabases.UseCompatibleStateImageBehavior = false;
            this.lvDatabases.ColumnClick += new System.Windows.Forms.ColumnClickEventHandler(this.lvDatabases_ColumnClick);
            this.lvDatabases.DragDrop += new System.Windows.Forms.DragEventHandler(this.lvDatabases_DragDrop);
            // 
            // colDescription
            // 
            this.colDescription.Width = 150;
            // 
            // colDatabaseName
            // 
            this.colDatabaseName.Width = 115;
            // 
            // colServerName
            // 
            this.colServerName.Width = 115;
            // 
            // colFailoverPartner
            // 
            this.colFailoverPartner.Width = 110;
            // 
            // btnAdd
            // 
            this.btnAdd.Location = new System.Drawing.Point(510, 20);
            this.btnAdd.Name = "btnAdd";
            this.btnAdd.Size = new System.Drawing.Size(80, 23);
            this.btnAdd.TabIndex = 1;
            this.btnAdd.Text = "Add...";
            this.btnAdd.UseVisualStyleBackColor = true;
            this.btnAdd.Click += new System.EventHandler(this.btnAdd_Click);
            // 
            // btnEdit
            // 
            this.btnEdit.Location = new System.Drawing.Point(510, 49);
            this.btnEdit.Name = "btnEdit";
            this.btnEdit.Size = new System.Drawing.Size(80, 23);
            this.btnEdit.TabIndex = 2;
            this.btnEdit.Text = "Edit...";
            this.btnEdit.UseVisualStyleBackColor = true;
            this.btnEdit.Click += new System.EventHandler(this.btnEdit_Click);
            // 
            // btnCopy
            // 
            this.btnCopy.Location = new System.Drawing.Point(510, 78);
            this.btnCopy.Name = "btnCopy";
            this.btnCopy.Size = new System.Drawing.Size(80, 23);
            this.btnCopy.TabIndex = 3;
            this.btnCopy.Text = "Copy...";
            this.btnCopy.UseVisualStyleBackColor = true;
            this.btnCopy.Click += new System.EventHandler(this.btnCopy_Click);
            // 
            // btnDelete
            // 
            this.btnDelete.Location = new System.Drawing.Point(510, 107);
            this.btnDelete.Name = "btnDelete";
            this.btnDelete.Size = new System.Drawing.Size(80, 23);
            this.btnDelete.TabIndex = 4;
            this.btnDelete.Text = "Delete";
            this.btnDelete.UseVisualStyleBackColor = true;
            this.btnDelete.Click += new System.EventHandler(this.btnDelete_Click);
            // 
            // lblIIS
            // 
            this.lblIIS.AutoSize = true;
            this.lblIIS.Location = new System.Drawing.Point(12, 267);
            this.lblIIS.Name = "lblIIS";
            // 
            // txtIIS
            // 
            this.txtIIS.Location = new System.Drawing.Point(130, 264);
            this.txtIIS.Name = "txtIIS";
            this.txtIIS.Size = new System.Drawing.Size(220, 20);
            this.txtIIS.TabIndex = 3;
            this.txtIIS.TextChanged += new System.EventHandler(this.OnValueChanged);
            // 
            // lblSecurityMode
            // 
            this.lblSecurityMode.AutoSize = true;
            this.lblSecurityMode.Location = new System.Drawing.Point(12, 296);
            this.lblSecurityMode.Name = "lblSecurityMode";
            this.lblSecurityMode.Text = "Security mode";
            // 
            // cmbSecurityMode
            // 
            this.cmbSecurityMode.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbSecurityMode.Location = new System.Drawing.Point(130, 293);
            this.cmbSecurityMode.Name = "cmbSecurityMode";
            this.cmbSecurityMode.Size = new System.Drawing.Size(220, 21);
            this.cmbSecurityMode.TabIndex = 4;
            this.cmbSecurityMode.SelectedIndexChanged += new System.EventHandler(this.OnValueChanged);
            // 
            // lblAuthType
            // 
            this.lblAuthType.AutoSize = true;
            this.lblAuthType.Location = new System.Drawing.Point(12, 325);
            this.lblAuthType.Name = "lblAuthType";
            this.lblAuthType.Text = "Sign-in type";
            // 
            // cmbAuthType
            // 
            this.cmbAuthType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbAuthType.Items.AddRange(new object[] {
            "BOSS",
            "Active Directory",
            "Microsoft Entra ID"});
            this.cmbAuthType.Location = new System.Drawing.Point(130, 322);
            this.cmbAuthType.Name = "cmbAuthType";
            this.cmbAuthType.Size = new System.Drawing.Size(220, 21);
            this.cmbAuthType.TabIndex = 5;
            this.cmbAuthType.SelectedIndexChanged += new System.EventHandler(this.cmbAuthType_SelectedIndexChanged);
            // 
            // lblTenantId
            // 
            this.lblTenantId.AutoSize = true;
            this.lblTenantId.Location = new System.Drawing.Point(12, 354);
            this.lblTenantId.Name = "lblTenantId";
            this.lblTenantId.Text = "Tenant ID";
            // 
            // txtTenantId
            // 
            this.txtTenantId.Enabled = false;
            this.txtTenantId.Location = new System.Drawing.Point(130, 351);
            this.txtTenantId.Name = "txtTenantId";
            this.txtTenantId.Size = new System.Drawing.Size(482, 20);
            this.txtTenantId.TabIndex = 6;
            this.txtTenantId.TextChanged += new System.EventHandler(this.OnValueChanged);
            // 
            // lblClientId
            // 
            this.lblClientId.AutoSize = true;
            this.lblClientId.Location = new System.Drawing.Point(12, 383);
            this.lblClientId.Name = "lblClientId";
            this.lblClientId.Text = "Client ID";
            // 
            // txtClientId
            // 
            this.txtClientId.Enabled = false;
            this.txtClientId.Location = new System.Drawing.Point(130, 380);
            this.txtClientId.Name = "txtClientId";
            this.txtClientId.Size = new System.Drawing.Size(482, 20);
            this.txtClientId.TabIndex = 7;
            this.txtClientId.TextChanged += new System.EventHandler(this.OnValueChanged);
            // 
            // lblRedirectUri
            // 
            this.lblRedirectUri.AutoSize = true;
            this.lblRedirectUri.Location = new System.Drawing.Point(12, 412);
            this.lblRedirectUri.Name = "lblRedirectUri";
            this.lblRedirectUri.Text = "Redirect URI";
            // 
            // txtRedirectUri
            // 
            this.txtRedirectUri.Enabled = false;
            this.txtRedirectUri.Location = new System.Drawing.Point(130, 409);
            this.txtRedirectUri.Name = "txtRedirectUri";
            this.txtRedirectUri.Size = new System.Drawing.Size(482, 20);
            this.txtRedirectUri.TabIndex = 8;
            this.txtRedirectUri.TextChanged += new System.EventHandler(this.OnValueChanged);
            // 
            // lblLanguage
            // 
            this.lblLanguage.AutoSize = true;
            this.lblLanguage.Location = new System.Drawing.Point(12, 441);
            this.lblLanguage.Name = "lblLanguage";
            this.lblLanguage.Text = "Language";
            // 
            // cmbLanguage
            // 
            this.cmbLanguage.Items.AddRange(new object[] {
            "en-GB",
            "en-US"});
            this.cmbLanguage.Location = new System.Drawing.Point(130, 438);
            this.cmbLanguage.Name = "cmbLanguage";
            this.cmbLanguage.Size = new System.Drawing.Size(100, 21);
            this.cmbLanguage.TabIndex = 9;
            this.cmbLanguage.TextChanged += new System.EventHandler(this.OnValueChanged);
            // 
            // chkBypassLogin
            // 
            this.chkBypassLogin.AutoSize = true;
            this.chkBypassLogin.Location = new System.Drawing.Point(130, 469);
            this.chkBypassLogin.Name = "chkBypassLogin";
            this.chkBypassLogin.TabIndex = 10;
            this.chkBypassLogin.Text = "Bypass login";
            this.chkBypassLogin.UseVisualStyleBackColor = true;
            this.chkBypassLogin.CheckedChanged += new System.EventHandler(this.OnValueChanged);
            // 
            // chkShowUserCount
            // 
            this.chkShowUserCount.AutoSize = true;
            this.chkShowUserCount.Location = new System.Drawing.Point(260, 469);
            this.chkShowUserCount.Name = "chkShowUserCount";
            this.chkShowUserCount.TabIndex = 11;
            this.chkShowUserCount.Text = "Show user count";
            this.chkShowUserCount.UseVisualStyleBackColor = true;
            this.chkShowUserCount.CheckedChanged += new System.EventHandler(this.OnValueChanged);
            // 
            // chkTimeTrackModule
            // 
            this.chkTimeTrackModule.AutoSize = true;
            this.chkTimeTrackModule.Location = new System.Drawing.Point(410, 469);
            this.chkTimeTrackModule.Name = "chkTimeTrackModule";
            this.chkTimeTrackModule.TabIndex = 12;
            this.chkTimeTrackModule.Text = "Time track module";
            this.chkTimeTrackModule.UseVisualStyleBackColor = true;
            this.chkTimeTrackModule.CheckedChanged += new System.EventHandler(this.OnValueChanged);
            // 
            // btnSave
            // 
            this.btnSave.Location = new System.Drawing.Point(446, 505);
            this.btnSave.Name = "btnSave";
            this.btnSave.Size = new System.Drawing.Size(80, 23);
            this.btnSave.TabIndex = 13;
            this.btnSave.Text = "Save";
            this.btnSave.UseVisualStyleBackColor = true;
            this.btnSave.Click += new System.EventHandler(this.btnSave_Click);
            // 
            // btnClose
            // 
            this.btnClose.Location = new System.Drawing.Point(532, 505);
            this.btnClose.Name = "btnClose";
            this.btnClose.Size = new System.Drawing.Size(80, 23);
            this.btnClose.TabIndex = 14;
            this.btnClose.Text = "Close";
            this.btnClose.UseVisualStyleBackColor = true;
            this.btnClose.Click += new System.EventHandler(this.btnClose_Click);
            // 
            // ConfigUtil
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = global::PelsaVik.Utils.Config.Properties.Settings.Default.ProActAutoScaleMode;
            this.CancelButton = this.btnClose;
            this.ClientSize = new System.Drawing.Size(624, 540);
            this.Controls.Add(this.lblPath);
            this.Controls.Add(this.txtPath);
            this.Controls.Add(this.btnBrowse);
            this.Controls.Add(this.grpDatabases);
            this.Controls.Add(this.lblIIS);
            this.Controls.Add(this.txtIIS);
            this.Controls.Add(this.lblSecurityMode);
            this.Controls.Add(this.cmbSecurityMode);
            this.Controls.Add(this.lblAuthType);
            this.Controls.Add(this.cmbAuthType);
            this.Controls.Add(this.lblTenantId);
            this.Controls.Add(this.txtTenantId);
            this.Controls.Add(this.lblClientId);
            this.Controls.Add(this.txtClientId);
            this.Controls.Add(this.lblRedirectUri);
            this.Controls.Add(this.txtRedirectUri);
            this.Controls.Add(this.lblLanguage);
            this.Controls.Add(this.cmbLanguage);
            this.Controls.Add(this.chkBypassLogin);
            this.Controls.Add(this.chkShowUserCount);
            this.Controls.Add(this.chkTimeTrackModule);
            this.Controls.Add(this.btnSave);
            this.Controls.Add(this.btnClose);
            this.Font = global::PelsaVik.Utils.Config.Properties.Settings.Default.ProActFont;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.Name = "ConfigUtil";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.ConfigUtil_FormClosing);
            this.grpDatabases.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Label lblPath;
        private System.Windows.Forms.TextBox txtPath;
        private System.Windows.Forms.Button btnBrowse;
        private System.Windows.Forms.GroupBox grpDatabases;
        private PelsaVik.Utils.Config.ListViewEx lvDatabases;
        private System.Windows.Forms.ColumnHeader colDescription;
        private System.Windows.Forms.ColumnHeader colDatabaseName;
        private System.Windows.Forms.ColumnHeader colServerName;
        private System.Windows.Forms.ColumnHeader colFailoverPartner;
        private System.Windows.Forms.Button btnAdd;
        private System.Windows.Forms.Button btnEdit;
        private System.Windows.Forms.Button btnCopy;
        private System.Windows.Forms.Button btnDelete;
        private System.Windows.Forms.Label lblIIS;
        private System.Windows.Forms.TextBox txtIIS;
        private System.Windows.Forms.Label lblSecurityMode;
        private System.Windows.Forms.ComboBox cmbSecurityMode;
        private System.Windows.Forms.Label lblAuthType;
        private System.Windows.Forms.ComboBox cmbAuthType;
        private System.Windows.Forms.Label lblTenantId;
        private System.Windows.Forms.TextBox txtTenantId;
        private System.Windows.Forms.Label lblClientId;
        private System.Windows.Forms.TextBox txtClientId;
        private System.Windows.Forms.Label lblRedirectUri;
        private System.Windows.Forms.TextBox txtRedirectUri;
        private System.Windows.Forms.Label lblLanguage;
        private System.Windows.Forms.ComboBox cmbLanguage;
        private System.Windows.Forms.CheckBox chkBypassLogin;
        private System.Windows.Forms.CheckBox chkShowUserCount;
        private System.Windows.Forms.CheckBox chkTimeTrackModule;
        private System.Windows.Forms.Button btnSave;
        private System.Windows.Forms.Button btnClose;
    }
}
