/*
 * Base class for the wizard steps: a user control that a frmWizard attaches through Init and then
 * queries through the virtual Next, IsBtnEnabled and Accept. By default there is no next step,
 * every button is enabled and the step accepts. Changes to Title and SubTitle are stored under a
 * lock on the panel and then passed to the owner's RefreshTitle, and RefreshBtnState passes on to
 * the owner the same way. Until Init runs, frmOwner is null and these notifications do nothing, so
 * a subclass's InitializeComponent can set titles safely.
 */
using System;
using System.Windows.Forms;
using System.ComponentModel;

namespace RaldaRix.Admin.UI
{
   [ToolboxItem(false)]
   public class WizardPanel : UserControl, IServiceProvider
   {
      private frmWizard frmOwner = null;
      private Task oTask = null;
      private System.ComponentModel.IContainer components = null;

      public WizardPanel()
      {
         InitializeComponent();
         this.Size = new System.Drawing.Size(493, 261);
      } // ctor

      [Browsable(false)]
      public virtual WizardPanel Next { get { return null; } }
      [Browsable(false)]
      public Task Task
      {
         get 
         { 
            return oTask; 
         }
      }

      // Eigenschaften
      private string sTitle = null;
      [Browsable(true), Description("Setzt den Titel für dieses Panel im Wizard fest.")]
      public string Title
      {
         get
         {
            lock (this)
               return this.sTitle;
         }
         set
         {
            lock (this)
               this.sTitle = value;
            // The owner is notified outside the lock.
            NotifyTitleChanged();
         }
      } // prop Title

      private string sSubTitle = null;
      [Browsable(true), Description("Setzt den Unter-Titel für dieses Panel im Wizard fest.")]
      public string SubTitle
      {
         get
         {
            lock (this)
               return this.sSubTitle;
         }
         set
         {
            lock (this)
               this.sSubTitle = value;
            NotifyTitleChanged();
         }
      } // prop SubTitle

      internal void Init(frmWizard frmOwner, Task oTask)
      {
         this.frmOwner = frmOwner;
         this.oTask = oTask;
         // OnInit runs after the owner and task are stored, so an override can already use Task.
         OnInit();
      } // proc Init

      protected virtual void OnInit() { }
      protected virtual void DisposeTrue() { }

      // Wizard-Methoden
      public virtual bool IsBtnEnabled(WizardButton iBtn) { return true; }
      public virtual bool Accept() { return true; }

      // Wizard-Routinen
      protected internal virtual void OnRefreshBtnState() { }

      // Helper-Methoden
      protected void RefreshBtnState()
      {
         if (frmOwner != null)
            frmOwner.RefreshBtnState();
      } // proc RefreshBtnState

      private void NotifyTitleChanged()
      {
         if (frmOwner != null)
            frmOwner.RefreshTitle();
      } // proc NotifyTitleChanged

      // IServiceProvider
      object IServiceProvider.GetService(Type serviceType)
      {
         // Answers through Component.GetService, which resolves services through the control's
         // site and returns null when there is none.
         return this.GetService(serviceType);
      } // func IServiceProvider.GetService

      protected override void Dispose(bool disposing)
      {
         // DisposeTrue runs only on explicit disposal, before the container's components are
         // released.
         if (disposing)
            DisposeTrue();
         if (disposing && (components != null))
            components.Dispose();
         base.Dispose(disposing);
      } // proc Dispose

      private void InitializeComponent()
      {
         this.SuspendLayout();
         this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
         this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
         this.Name = "WizardPanel";
         this.Size = new System.Drawing.Size(493, 261);
         this.ResumeLayout(false);
      } // proc InitializeComponent
   } // class WizardPanel
} // namespace RaldaRix.Admin.UI
