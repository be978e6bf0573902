using System;
using System.Diagnostics;
using System.Windows.Forms;

namespace Valvavel.Components.ElsterConfig.View
{   
    partial class ElsterConfigPageSupportOptions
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

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.rbSendeXml = new System.Windows.Forms.RadioButton();
            this.rbInfo = new System.Windows.Forms.RadioButton();
            this.rbDebug = new System.Windows.Forms.RadioButton();
            this.rbTrace = new System.Windows.Forms.RadioButton();
            this.labelLogPath = new System.Windows.Forms.Label();
            this.btLogPath = new System.Windows.Forms.Button();
            this.label1 = new System.Windows.Forms.Label();
            this.cbLogging = new System.Windows.Forms.CheckBox();
            this.btDeleteSupport = new System.Windows.Forms.Button();
            this.folderBrowserDialogSupport = new System.Windows.Forms.FolderBrowserDialog();
            this.labelVorgehen = new System.Windows.Forms.Label();
            this.labelEntfernen = new System.Windows.Forms.Label();
            this.cbStatusChange = new System.Windows.Forms.CheckBox();
            this.groupBox1.SuspendLayout();
            this.SuspendLayout();
            // 
            // labelTitle
            // 
            this.labelTitle.Location = new System.Drawing.Point(10, 5);
            this.labelTitle.Margin = new System.Windows.Forms.Padding(0);
            this.labelTitle.Size = new System.Drawing.Size(212, 23);
            this.labelTitle.Text = "ELSTER Support-Optionen";
            // 
            // labelSubtitle
            // 
            this.labelSubtitle.Location = new System.Drawing.Point(10, 29);
            this.labelSubtitle.Margin = new System.Windows.Forms.Padding(0);
            this.labelSubtitle.Size = new System.Drawing.Size(792, 68);
            this.labelSubtitle.Text = "Aktivierung Support Optionen. Das Programm muss mit Adimrechten gestartet werden!" +
    "";
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.rbSendeXml);
            this.groupBox1.Controls.Add(this.rbInfo);
            this.groupBox1.Controls.Add(this.rbDebug);
            this.groupBox1.Controls.Add(this.rbTrace);
            this.groupBox1.Controls.Add(this.labelLogPath);
            this.groupBox1.Controls.Add(this.btLogPath);
            this.groupBox1.Controls.Add(this.label1);
            this.groupBox1.Controls.Add(this.cbLogging);
            this.groupBox1.Location = new System.Drawing.Point(33, 115);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(384, 200);
            this.groupBox1.TabIndex = 6;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Log2Console";
            // 
            // rbSendeXml
            // 
            this.rbSendeXml.AutoSize = true;
            this.rbSendeXml.Location = new System.Drawing.Point(27, 135);
            this.rbSendeXml.Name = "rbSendeXml";
            this.rbSendeXml.Size = new System.Drawing.Size(102, 21);
            this.rbSendeXml.TabIndex = 12;
            this.rbSendeXml.TabStop = true;
            this.rbSendeXml.Text = "Sende XML";
            this.rbSendeXml.UseVisualStyleBackColor = true;
            // 
            // rbInfo
            // 
            this.rbInfo.AutoSize = true;
            this.rbInfo.Location = new System.Drawing.Point(27, 113);
            this.rbInfo.Name = "rbInfo";
            this.rbInfo.Size = new System.Drawing.Size(52, 21);
            this.rbInfo.TabIndex = 11;
            this.rbInfo.TabStop = true;
            this.rbInfo.Text = "Info";
            this.rbInfo.UseVisualStyleBackColor = true;
            // 
            // rbDebug
            // 
            this.rbDebug.AutoSize = true;
            this.rbDebug.Location = new System.Drawing.Point(27, 89);
            this.rbDebug.Name = "rbDebug";
            this.rbDebug.Size = new System.Drawing.Size(71, 21);
            this.rbDebug.TabIndex = 10;
            this.rbDebug.TabStop = true;
            this.rbDebug.Text = "Debug";
            this.rbDebug.UseVisualStyleBackColor = true;
            // 
            // rbTrace
            // 
            this.rbTrace.AutoSize = true;
            this.rbTrace.Location = new System.Drawing.Point(27, 66);
            this.rbTrace.Name = "rbTrace";
            this.rbTrace.Size = new System.Drawing.Size(66, 21);
            this.rbTrace.TabIndex = 9;
            this.rbTrace.TabStop = true;
            this.rbTrace.Text = "Trace";
            this.rbTrace.UseVisualStyleBackColor = true;
            // 
            // labelLogPath
            // 
            this.labelLogPath.AutoSize = true;
            this.labelLogPath.Location = new System.Drawing.Point(149, 165);
            this.labelLogPath.Name = "labelLogPath";
            this.labelLogPath.Size = new System.Drawing.Size(0, 17);
            this.labelLogPath.TabIndex = 8;
            // 
            // btLogPath
            // 
            this.btLogPath.Location = new System.Drawing.Point(27, 159);
            this.btLogPath.Name = "btLogPath";
            this.btLogPath.Size = new System.Drawing.Size(110, 31);
            this.btLogPath.TabIndex = 6;
            this.btLogPath.Text = "Logging Pfad";
            this.btLogPath.UseVisualStyleBackColor = true;
            this.btLogPath.Click += new System.EventHandler(this.btLogPath_Click);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(27, 47);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(212, 17);
            this.label1.TabIndex = 1;
            this.label1.Text = "Bitte Logging-Ebene auswählen:";
            // 
            // cbLogging
            // 
            this.cbLogging.AutoSize = true;
            this.cbLogging.Location = new System.Drawing.Point(27, 25);
            this.cbLogging.Name = "cbLogging";
            this.cbLogging.Size = new System.Drawing.Size(146, 21);
            this.cbLogging.TabIndex = 0;
            this.cbLogging.Text = "Logging aktivieren";
            this.cbLogging.UseVisualStyleBackColor = true;
            // 
            // btDeleteSupport
            // 
            this.btDeleteSupport.Location = new System.Drawing.Point(33, 355);
            this.btDeleteSupport.Name = "btDeleteSupport";
            this.btDeleteSupport.Size = new System.Drawing.Size(108, 36);
            this.btDeleteSupport.TabIndex = 7;
            this.btDeleteSupport.Text = "Entfernen";
            this.btDeleteSupport.UseVisualStyleBackColor = true;
            this.btDeleteSupport.Click += new System.EventHandler(this.btDeleteSupport_Click);
            // 
            // labelVorgehen
            // 
            this.labelVorgehen.AutoSize = true;
            this.labelVorgehen.Location = new System.Drawing.Point(423, 126);
            this.labelVorgehen.Name = "labelVorgehen";
            this.labelVorgehen.Size = new System.Drawing.Size(16, 17);
            this.labelVorgehen.TabIndex = 8;
            this.labelVorgehen.Text = "a";
            // 
            // labelEntfernen
            // 
            this.labelEntfernen.AutoSize = true;
            this.labelEntfernen.Location = new System.Drawing.Point(147, 359);
            this.labelEntfernen.Name = "labelEntfernen";
            this.labelEntfernen.Size = new System.Drawing.Size(16, 17);
            this.labelEntfernen.TabIndex = 9;
            this.labelEntfernen.Text = "a";
            // 
            // cbStatusChange
            // 
            this.cbStatusChange.AutoSize = true;
            this.cbStatusChange.Location = new System.Drawing.Point(33, 324);
            this.cbStatusChange.Name = "cbStatusChange";
            this.cbStatusChange.Size = new System.Drawing.Size(340, 21);
            this.cbStatusChange.TabIndex = 10;
            this.cbStatusChange.Text = "Manuelles Ändern Status LStB Protokollabholung";
            this.cbStatusChange.UseVisualStyleBackColor = true;
            // 
            // ElsterConfigPageSupportOptions
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.cbStatusChange);
            this.Controls.Add(this.labelEntfernen);
            this.Controls.Add(this.labelVorgehen);
            this.Controls.Add(this.btDeleteSupport);
            this.Controls.Add(this.groupBox1);
            this.Name = "ElsterConfigPageSupportOptions";
            this.Size = new System.Drawing.Size(821, 595);
            this.Controls.SetChildIndex(this.labelTitle, 0);
            this.Controls.SetChildIndex(this.labelSubtitle, 0);
            this.Controls.SetChildIndex(this.groupBox1, 0);
            this.Controls.SetChildIndex(this.btDeleteSupport, 0);
            this.Controls.SetChildIndex(this.labelVorgehen, 0);
            this.Controls.SetChildIndex(this.labelEntfernen, 0);
            this.Controls.SetChildIndex(this.cbStatusChange, 0);
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.CheckBox cbLogging;
        private System.Windows.Forms.Button btLogPath;
        private System.Windows.Forms.Button btDeleteSupport;
        private System.Windows.Forms.FolderBrowserDialog folderBrowserDialogSupport;
        private System.Windows.Forms.Label labelLogPath;
        private System.Windows.Forms.RadioButton rbSendeXml;
        private System.Windows.Forms.RadioButton rbInfo;
        private System.Windows.Forms.RadioButton rbDebug;
        private System.Windows.Forms.RadioButton rbTrace;
        private System.Windows.Forms.Label labelVorgehen;
        private System.Windows.Forms.Label labelEntfernen;
        private System.Windows.Forms.CheckBox cbStatusChange;
    }
}
