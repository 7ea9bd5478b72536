using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace RaltaRix.Adapters.Web.Design.TableDesign
{
	/// <summary>
	/// A <see cref="UserControl"/> that inderacts wiuth an <see cref="ITableSchemaMatchingResult"/> object and allows all match failures
	/// to be reported.
	/// </summary>
	public class TableSchemaMatchDebugViewer : UserControl
	{
		#region attributes
		private IList<TableSchemaMatchFailure> mMatchFailureDetails = null;
	    private EventHandler<TableSchemaMatchFailureSelectedEventArgs> mMatchFailureSelected = null;
	    #endregion

	    #region ctor

		/// <summary>
		/// Default ctor.
		/// </summary>
		public TableSchemaMatchDebugViewer()
			{
			InitializeComponent();
			}
		#endregion

		#region properties
		/// <summary>
		/// <see cref="IList{T}"/> where T is <see cref="TableSchemaMatchFailure"/>. This <b>IList</b> is a container for
		/// <see cref="TableSchemaMatchFailure"/> objects which represent a match failure. It will be show in the UI when set.
		/// </summary>
		public IList<TableSchemaMatchFailure> MatchFailureDetails
			{
			[System.Diagnostics.DebuggerStepThrough]
			get {return mMatchFailureDetails;}
			set
				{
				mMatchFailureDetails = value;
				// The list is copied into the view only here, so later changes to the same list
				// stay hidden until it is assigned again. No selection event is raised.
				UpdateDebugMatchingList();
				}
			}
		#endregion

		#region EventHandlers

		/// <summary>
		/// Event which is triggered when a user chooses one of the row heders with a match failure, or implicitly
		/// with a call to the <see cref="SelectFirstFailure"/> method.
		/// </summary>
		public event EventHandler<TableSchemaMatchFailureSelectedEventArgs> MatchFailureSelected
			{
			add {mMatchFailureSelected += value;}
			remove { mMatchFailureSelected -= value;}
			}
		#endregion

		#region public methods
		/// <summary>
		/// Triggers the <see cref="MatchFailureSelected"/> event if their are any reported <see cref="TableSchemaMatchFailure"/> objects.
		/// </summary>
		public void SelectFirstFailure()
			{
			if(lvDetails.Items.Count > 0)
				{
				// Setting Selected in code does not raise Click, so the event is raised directly.
				lvDetails.Items[0].Selected = true;
				DoMatchFailureSelectedEvent();
				}
			}
		#endregion

		#region private methods
		void UpdateDebugMatchingList()
			{
			lvDetails.BeginUpdate();
			// EndUpdate sits in the finally block so drawing resumes even after the early return
			// for a null list.
			try
				{
				lvDetails.Items.Clear();

				// A null list just leaves the view empty.
				if(mMatchFailureDetails == null)
					{
					return;
					}

				//add new items...
				foreach(TableSchemaMatchFailure matchFailure in mMatchFailureDetails)
					{
					// Row and column are shown one-based, so Row 0 and Column 2 display as "1" and
					// "3".
					int row = matchFailure.Row + 1;
					int col = matchFailure.Column + 1;
					ListViewItem newItem = lvDetails.Items.Add(row.ToString());
					// DoMatchFailureSelectedEvent casts this Tag back to a failure, so every item
					// must carry one.
					newItem.Tag = matchFailure;
					// Column below zero (for example -1) leaves the column cell blank, so a
					// failure that covers a whole row shows no column number.
					if(col > 0)
						{
						newItem.SubItems.Add(col.ToString());
						}
					else
						{
						newItem.SubItems.Add(string.Empty);
						}
					newItem.SubItems.Add(matchFailure.Message);
					}

				lvDetails.AutoResizeColumns(ColumnHeaderAutoResizeStyle.HeaderSize);
				}
			finally
				{
				lvDetails.EndUpdate();
				}
			}

		void DoMatchFailureSelectedEvent()
			{
			// Without a selected item there is nothing to report, and no event is raised.
			if(lvDetails.SelectedItems.Count > 0)
				{
				TableSchemaMatchFailure matchFailure = (TableSchemaMatchFailure)lvDetails.SelectedItems[0].Tag;
				DoMatchFailureSelectedEvent(matchFailure);
				}
			}

		void DoMatchFailureSelectedEvent(TableSchemaMatchFailure matchFailure)
			{
			if(mMatchFailureSelected != null)
				{
				mMatchFailureSelected.Invoke(this, new TableSchemaMatchFailureSelectedEventArgs(matchFailure));
				}
			}
		#endregion

		#region event handlers
		void DetailsListClickEventHandler(object sender, EventArgs e)
			{
			DoMatchFailureSelectedEvent();
			}
		#endregion
		#region dispose
		/// <summary>
		/// Disposes this control object.
		/// </summary>
		/// <param name="disposing">when <see langword="true"/> this call was from a call to the <see cref="Component.Dispose()"/>
		/// method and managed resources are released as well; when <see langword="false"/>, only unmanaged resources are released.</param>
		protected override void Dispose( bool disposing )
			{
			if( disposing && components != null ) components.Dispose();
			base.Dispose( disposing );
			}
		#endregion

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.lvDetails = new System.Windows.Forms.ListView();
			this.colheadRow = new System.Windows.Forms.ColumnHeader();
			this.colheadColumn = new System.Windows.Forms.ColumnHeader();
			this.colheadError = new System.Windows.Forms.ColumnHeader();
			this.SuspendLayout();
			// 
			// lvDetails
			// 
			this.lvDetails.AutoArrange = false;
			this.lvDetails.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
						this.colheadRow,
						this.colheadColumn,
						this.colheadError});
			this.lvDetails.Dock = System.Windows.Forms.DockStyle.Fill;
			this.lvDetails.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.lvDetails.ForeColor = System.Drawing.Color.Red;
			this.lvDetails.FullRowSelect = true;
			this.lvDetails.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
			this.lvDetails.Location = new System.Drawing.Point(0, 0);
			this.lvDetails.MultiSelect = false;
			this.lvDetails.Name = "lvDetails";
			this.lvDetails.ShowGroups = false;
			this.lvDetails.ShowItemToolTips = true;
			this.lvDetails.Size = new System.Drawing.Size(541, 57);
			this.lvDetails.TabIndex = 1;
			this.lvDetails.UseCompatibleStateImageBehavior = false;
			this.lvDetails.View = System.Windows.Forms.View.Details;
			this.lvDetails.Click += new System.EventHandler(this.DetailsListClickEventHandler);
			// 
			// colheadRow
			// 
			this.colheadRow.Text = "Row";
			this.colheadRow.Width = 37;
			// 
			// colheadColumn
			// 
			this.colheadColumn.Text = "Column";
			this.colheadColumn.Width = 51;
			// 
			// colheadError
			// 
			this.colheadError.Text = "Matching Error";
			this.colheadError.Width = 368;
			// 
			// TableSchemaMatchDebugViewer
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.lvDetails);
			this.Name = "TableSchemaMatchDebugViewer";
			this.Size = new System.Drawing.Size(541, 57);
			this.ResumeLayout(false);
		}
		#endregion

		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.ListView lvDetails;
		private System.Windows.Forms.ColumnHeader colheadRow;
		private System.Windows.Forms.ColumnHeader colheadColumn;
		private System.Windows.Forms.ColumnHeader colheadError;
		}
	}
