/*
 * A login dialog that sends the typed email and a hash of the password to a portal endpoint as
 * query parameters. On a success code it stores the returned user profile, a unique machine id and
 * a locally generated serial through ClassLicenseToolcaz.SetKeyRegistryWin, then disposes itself.
 * The check box toggles password masking, and the two links open portal pages.
 */
using Caldaria.Toolcaz.UTILS;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Net;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;

namespace Caldaria.Toolcaz.LOGIN
{
    public class frmLogin : Form
    {
        private TextBox txtb_Email;
        private Label label1;
        private Label label2;
        private TextBox txtb_Pass;
        private Button button1;
        private CheckBox chk_show_hide_pass;
        private LinkLabel link_RestorePass;
        private LinkLabel linkCreateAccount;
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        public frmLogin()
        {
            InitializeComponent();
        }

        private void Btn_login_Click(object sender, EventArgs e)
        {
            // A portal that cannot be reached, that answers with an error status or with what is
            // not a JSON object gets the same message as a refused login.
            try
            {
                // ServicePointManager is process-wide, so this sets TLS 1.2 for every later
                // request made through it in the process, not just this one.
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;// HTTPS
                // Only the lowercased hash of the password is sent, never the typed text.
                string hashPass = ClassUtility.SHA.GenerateSHA512String(txtb_Pass.Text).ToLower();
                // The email is escaped because users type it, while the hash and unique id are
                // appended as they come; the accion parameter selects the login operation on the
                // portal.
                Uri _url = new Uri(ClassLicenseToolcaz.GetPortalUrl() + "toolcaz_autocad.php?email=" + Uri.EscapeDataString(txtb_Email.Text ?? string.Empty) + "&pass=" + hashPass + "&guid=" + ClassUniqueID.GetUniqueID() + "&accion=TOOLCAZ_Login");
                var _request = (HttpWebRequest)WebRequest.Create(_url.ToString());
                String _responseString;
                using (var _response = (HttpWebResponse)_request.GetResponse())
                using (System.IO.StreamReader _responseStream = new System.IO.StreamReader(_response.GetResponseStream(), Encoding.UTF8))
                {
                    _responseString = _responseStream.ReadToEnd().ToString();
                }

                // Only the exact text "[]" is taken as a refused login here; any other body goes
                // to JObject.Parse, which throws for arrays and non-JSON and so ends in the catch
                // with the same message.
                if (_responseString == "[]")
                {
                    MessageBox.Show("Error al loguearse, contacte al administrador", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                else
                {
                    dynamic response = Newtonsoft.Json.Linq.JObject.Parse(_responseString);
                    // The status code is read from the second element of the SERVER array; a
                    // shorter array or missing key throws into the catch.
                    switch (response["SERVER"][1]["SERVER_NUM"].ToString())
                    {
                        // Both codes count as a successful login and store the same profile
                        // fields.
                        case "7010":
                        case "7021":
                            ClassLicenseToolcaz.SetKeyRegistryWin("iuId", response["RESPONSE"]["TCAZ_ID"].ToString());
                            ClassLicenseToolcaz.SetKeyRegistryWin("iuName", response["RESPONSE"]["TCAZ_NAME"].ToString());
                            ClassLicenseToolcaz.SetKeyRegistryWin("iuLastname", response["RESPONSE"]["TCAZ_LAST_NAME"].ToString());
                            ClassLicenseToolcaz.SetKeyRegistryWin("iuEmail", response["RESPONSE"]["TCAZ_EMAIL"].ToString());
                            ClassLicenseToolcaz.SetKeyRegistryWin("iuCompany", response["RESPONSE"]["TCAZ_COMPANY"].ToString());
                            ClassLicenseToolcaz.SetKeyRegistryWin("iuCompanyposition", response["RESPONSE"]["TCAZ_COMPANY_POSITION"].ToString());
                            ClassLicenseToolcaz.SetKeyRegistryWin("iuProfession", response["RESPONSE"]["TCAZ_PROFESSION"].ToString());
                            ClassLicenseToolcaz.SetKeyRegistryWin("iuPhone", response["RESPONSE"]["TCAZ_PHONE"].ToString());
                            ClassLicenseToolcaz.SetKeyRegistryWin("iuCountry", response["RESPONSE"]["TCAZ_COUNTRY"].ToString());
                            ClassLicenseToolcaz.SetKeyRegistryWin("iuPaylevel", response["RESPONSE"]["TCAZ_PAY_LEVEL"].ToString());
                            ClassLicenseToolcaz.SetKeyRegistryWin("iuStatus", response["RESPONSE"]["TCAZ_STATUS"].ToString());
                            ClassLicenseToolcaz.SetKeyRegistryWin("iuDatereg", response["RESPONSE"]["TCAZ_DATE_REGISTRY"].ToString());
                            ClassLicenseToolcaz.SetKeyRegistryWin("iuDatelicense", response["RESPONSE"]["TCAZ_DATE_LICENSE"].ToString());
                            // The id is taken again from ClassUniqueID, the same call whose value
                            // went into the request URL.
                            ClassLicenseToolcaz.SetKeyRegistryWin("iuGuid", ClassUniqueID.GetUniqueID());
                            int _lenghtSerial = 20;
                            Guid _serial = Guid.NewGuid();
                            // A Guid prints as 32 hex digits in groups joined by 4 hyphens;
                            // removing the hyphens and keeping the first 20 digits gives, for
                            // example, 3f2504e04f8941d39a0c from
                            // 3f2504e0-4f89-41d3-9a0c-0305e82c3301, a new value on each login.
                            string _serialString = _serial.ToString().Replace("-", string.Empty).Substring(0, _lenghtSerial);
                            ClassLicenseToolcaz.SetKeyRegistryWin("iuSerial", _serialString);
                            MessageBox.Show("Sesión iniciada correctamente, ahora puede usar TOOLCAZ sin problemas", "Inicio sesión", MessageBoxButtons.OK, MessageBoxIcon.Information);
                            // Disposing closes the dialog once the profile is stored; the break
                            // still runs afterwards.
                            this.Dispose();
                            break;
                        // For these codes the portal supplies both the message and its title; any
                        // code not listed falls through the switch with no message and the form
                        // stays open.
                        case "7011":
                        case "7022":
                        case "7023":
                        case "7024":
                        case "7025":
                        case "7026":
                            MessageBox.Show(response["SERVER"][1]["SERVER_MSG"].ToString(), response["SERVER"][1]["SERVER_TITLE"].ToString(), MessageBoxButtons.OK, MessageBoxIcon.Error);
                            break;
                    }
                }
            }
            catch (Exception)
            {
                MessageBox.Show("Error al loguearse, contacte al administrador", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void ShowHidePass_CheckedChanged(object sender, EventArgs e)
        {
            // default(char) is the null character, which turns masking off; unchecking puts the
            // asterisk back.
            txtb_Pass.PasswordChar = chk_show_hide_pass.Checked ? default(char) : '*';
        }

        private void Link_RestorePass_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            link_RestorePass.LinkVisited = true;
            // The restore page is the portal base URL plus a fixed script name, opened by the
            // shell.
            System.Diagnostics.Process.Start(ClassLicenseToolcaz.GetPortalUrl() + "toolcaz_form_restore.php");
        }

        private void LinkCreateAccount_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            linkCreateAccount.LinkVisited = true;
            System.Diagnostics.Process.Start(ClassLicenseToolcaz.GetPortalUrl());
        }
        #region Windows Form Designer generated code

        /// <summary>
        /// Clean any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            // components is only non-null when the designer adds components that need disposing,
            // so the null check keeps this path from failing.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.txtb_Email = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.txtb_Pass = new System.Windows.Forms.TextBox();
            this.button1 = new System.Windows.Forms.Button();
            this.chk_show_hide_pass = new System.Windows.Forms.CheckBox();
            this.link_RestorePass = new System.Windows.Forms.LinkLabel();
            this.linkCreateAccount = new System.Windows.Forms.LinkLabel();
            this.SuspendLayout();
            // 
            // txtb_Email
            // 
            this.txtb_Email.Location = new System.Drawing.Point(108, 25);
            this.txtb_Email.Name = "txtb_Email";
            this.txtb_Email.Size = new System.Drawing.Size(184, 22);
            this.txtb_Email.TabIndex = 0;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(13, 25);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(47, 17);
            this.label1.TabIndex = 1;
            this.label1.Text = "E-mail";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(13, 53);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(81, 17);
            this.label2.TabIndex = 4;
            this.label2.Text = "Contraseña";
            // 
            // txtb_Pass
            // 
            this.txtb_Pass.Location = new System.Drawing.Point(108, 53);
            this.txtb_Pass.Name = "txtb_Pass";
            this.txtb_Pass.PasswordChar = '*';
            this.txtb_Pass.Size = new System.Drawing.Size(184, 22);
            this.txtb_Pass.TabIndex = 1;
            // 
            // button1
            // 
            this.button1.Location = new System.Drawing.Point(194, 156);
            this.button1.Name = "button1";
            this.button1.Size = new System.Drawing.Size(98, 23);
            this.button1.TabIndex = 3;
            this.button1.Text = "Iniciar";
            this.button1.UseVisualStyleBackColor = true;
            this.button1.Click += new System.EventHandler(this.Btn_login_Click);
            // 
            // chk_show_hide_pass
            // 
            this.chk_show_hide_pass.AutoSize = true;
            this.chk_show_hide_pass.Location = new System.Drawing.Point(108, 81);
            this.chk_show_hide_pass.Name = "chk_show_hide_pass";
            this.chk_show_hide_pass.Size = new System.Drawing.Size(153, 21);
            this.chk_show_hide_pass.TabIndex = 2;
            this.chk_show_hide_pass.Text = "Mostrar contraseña";
            this.chk_show_hide_pass.UseVisualStyleBackColor = true;
            this.chk_show_hide_pass.CheckedChanged += new System.EventHandler(this.ShowHidePass_CheckedChanged);
            // 
            // link_RestorePass
            // 
            this.link_RestorePass.AutoSize = true;
            this.link_RestorePass.Location = new System.Drawing.Point(12, 105);
            this.link_RestorePass.Name = "link_RestorePass";
            this.link_RestorePass.Size = new System.Drawing.Size(197, 17);
            this.link_RestorePass.TabIndex = 4;
            this.link_RestorePass.TabStop = true;
            this.link_RestorePass.Text = "¿Has olvidado tu contraseña?";
            this.link_RestorePass.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.Link_RestorePass_LinkClicked);
            // 
            // linkCreateAccount
            // 
            this.linkCreateAccount.AutoSize = true;
            this.linkCreateAccount.Location = new System.Drawing.Point(13, 127);
            this.linkCreateAccount.Name = "linkCreateAccount";
            this.linkCreateAccount.Size = new System.Drawing.Size(227, 17);
            this.linkCreateAccount.TabIndex = 5;
            this.linkCreateAccount.TabStop = true;
            this.linkCreateAccount.Text = "¿Aún no tienes cuenta? Regístrate";
            this.linkCreateAccount.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.LinkCreateAccount_LinkClicked);
            // 
            // frmLogin
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(301, 193);
            this.Controls.Add(this.linkCreateAccount);
            this.Controls.Add(this.link_RestorePass);
            this.Controls.Add(this.chk_show_hide_pass);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.txtb_Pass);
            this.Controls.Add(this.button1);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.txtb_Email);
            this.Name = "frmLogin";
            this.ShowIcon = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Iniciar sesión";
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion
    }
}
