/*
 * Maps rows of the dbo.LANTAVIAMaterial table to objects for LINQ to SQL, with VouchCode as the
 * primary key rather than ID. Every property setter follows the same sequence and does work only
 * when the value actually changes: partial Changing hook, PropertyChanging notice, field write,
 * PropertyChanged notice with the property's name, and partial Changed hook. Through the Storage
 * mappings, LINQ to SQL fills the fields directly on load, so loading raises no notices.
 */
namespace BrilaTro.Entity
{
	using System.Data.Linq;
	using System.Data.Linq.Mapping;
	using System;
	using System.Linq.Expressions;
	using System.ComponentModel;

	[global::System.Data.Linq.Mapping.TableAttribute(Name="dbo.LANTAVIAMaterial")]
	public partial class LANTAVIAMaterial : INotifyPropertyChanging, INotifyPropertyChanged
	{
		
		/// <summary>
		/// Shared by every PropertyChanging notice this class raises. Handlers cannot tell from it
		/// which property is about to change.
		/// </summary>
		private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);
		
		/// <summary>
		/// Mapped as a required column but not as the key; VouchCode holds that role in this class.
		/// </summary>
		private string _ID;
		
		private string _VouchCode;
		
		private string _WHCode;
		
		private string _PickingSTATUS;
		
		private string _VENDORCODE;
		
		private string _PickingTYPE;
		
		private string _MEMO;
		
		private System.Nullable<System.DateTime> _CreateTIME;
		
		private string _CreateUSER;
		
		private string _WorkPoint;
		
		private string _MUSER;
		
		private string _MUSERName;
		
		/// <summary>
		/// Non-nullable, so a new object holds DateTime.MinValue here until assigned, which is
		/// earlier than the 1753 lower limit of SQL Server's datetime.
		/// </summary>
		private System.DateTime _MTIME;
		
		private string _EATTRIBUTE1;
		
		private string _ISALLINSTORAGE;
		
		private string _AuditMan;
		
		private System.Nullable<System.DateTime> _AuditTime;
		
		/// <summary>
		/// Three-state flag backing the Bit column: true, false, or null when unset.
		/// </summary>
		private System.Nullable<bool> _IsMROItem;
		
		private string _DDState;
		
		private System.Nullable<int> _IsPickingOrBack;
		
		private string _OutCategory;
		
		#region 扩展属性变更事件定义

		
		/// <summary>
		/// Partial hook called once from the constructor. The call is compiled away when no
		/// implementation exists.
		/// </summary>
		partial void OnCreated();
		
		
		partial void OnIDChanging(string value);
		
		
		partial void OnIDChanged();
		
		
		partial void OnVouchCodeChanging(string value);
		
		
		partial void OnVouchCodeChanged();
		
		
		partial void OnWHCodeChanging(string value);
		
		
		partial void OnWHCodeChanged();
		
		
		partial void OnPickingSTATUSChanging(string value);
		
		
		partial void OnPickingSTATUSChanged();
		
		
		partial void OnVENDORCODEChanging(string value);
		
		
		partial void OnVENDORCODEChanged();
		
		
		partial void OnPickingTYPEChanging(string value);
		
		
		partial void OnPickingTYPEChanged();
		
		
		partial void OnMEMOChanging(string value);
		
		
		partial void OnMEMOChanged();
		
		
		partial void OnCreateTIMEChanging(System.Nullable<System.DateTime> value);
		
		
		partial void OnCreateTIMEChanged();
		
		
		partial void OnCreateUSERChanging(string value);
		
		
		partial void OnCreateUSERChanged();
		
		
		partial void OnWorkPointChanging(string value);
		
		
		partial void OnWorkPointChanged();
		
		
		partial void OnMUSERChanging(string value);
		
		
		partial void OnMUSERChanged();
		
		
		partial void OnMUSERNameChanging(string value);
		
		
		partial void OnMUSERNameChanged();
		
		
		partial void OnMTIMEChanging(System.DateTime value);
		
		
		partial void OnMTIMEChanged();
		
		
		partial void OnEATTRIBUTE1Changing(string value);
		
		
		partial void OnEATTRIBUTE1Changed();
		
		
		partial void OnISALLINSTORAGEChanging(string value);
		
		
		partial void OnISALLINSTORAGEChanged();
		
		
		partial void OnAuditManChanging(string value);
		
		
		partial void OnAuditManChanged();
		
		
		partial void OnAuditTimeChanging(System.Nullable<System.DateTime> value);
		
		
		partial void OnAuditTimeChanged();
		
		
		partial void OnIsMROItemChanging(System.Nullable<bool> value);
		
		
		partial void OnIsMROItemChanged();
		
		
		partial void OnDDStateChanging(string value);
		
		
		partial void OnDDStateChanged();
		
		
		partial void OnIsPickingOrBackChanging(System.Nullable<int> value);
		
		
		partial void OnIsPickingOrBackChanged();
		
		
		partial void OnOutCategoryChanging(string value);
		
		
		partial void OnOutCategoryChanged();
		#endregion


		
		/// <summary>
		/// Sets no field values itself, so required string columns such as PickingSTATUS start as
		/// null.
		/// </summary>
		public LANTAVIAMaterial()
		{
			OnCreated();
		}

		/// <summary>
		/// A required 40-character column. Without IsPrimaryKey, two objects with the same ID are
		/// still distinct rows to the change tracker.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_ID", DbType="NVarChar(40) NOT NULL", CanBeNull=false)]
		public string ID
		{
			get
			{
				return this._ID;
			}
			set
			{
				if ((this._ID != value))
				{
					this.OnIDChanging(value);
					this.SendPropertyChanging();
					this._ID = value;
					this.SendPropertyChanged("ID");
					this.OnIDChanged();
				}
			}
		}
		/// <summary>
		/// The primary key. LINQ to SQL uses it to tell tracked LANTAVIAMaterial rows apart, so its
		/// value decides which row an update or delete targets.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_VouchCode", DbType="NVarChar(40) NOT NULL", CanBeNull=false, IsPrimaryKey=true)]
		public string VouchCode
		{
			get
			{
				return this._VouchCode;
			}
			set
			{
				if ((this._VouchCode != value))
				{
					this.OnVouchCodeChanging(value);
					this.SendPropertyChanging();
					this._VouchCode = value;
					this.SendPropertyChanged("VouchCode");
					this.OnVouchCodeChanged();
				}
			}
		}

		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_WHCode", DbType="NVarChar(40)")]
		public string WHCode
		{
			get
			{
				return this._WHCode;
			}
			set
			{
				if ((this._WHCode != value))
				{
					this.OnWHCodeChanging(value);
					this.SendPropertyChanging();
					this._WHCode = value;
					this.SendPropertyChanged("WHCode");
					this.OnWHCodeChanged();
				}
			}
		}

		/// <summary>
		/// Required column. The setter still accepts null, and the NOT NULL rule is only enforced
		/// when the row reaches the database.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_PickingSTATUS", DbType="NVarChar(40) NOT NULL", CanBeNull=false)]
		public string PickingSTATUS
		{
			get
			{
				return this._PickingSTATUS;
			}
			set
			{
				if ((this._PickingSTATUS != value))
				{
					this.OnPickingSTATUSChanging(value);
					this.SendPropertyChanging();
					this._PickingSTATUS = value;
					this.SendPropertyChanged("PickingSTATUS");
					this.OnPickingSTATUSChanged();
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_VENDORCODE", DbType="NVarChar(40)")]
		public string VENDORCODE
		{
			get
			{
				return this._VENDORCODE;
			}
			set
			{
				if ((this._VENDORCODE != value))
				{
					this.OnVENDORCODEChanging(value);
					this.SendPropertyChanging();
					this._VENDORCODE = value;
					this.SendPropertyChanged("VENDORCODE");
					this.OnVENDORCODEChanged();
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_PickingTYPE", DbType="NVarChar(40)")]
		public string PickingTYPE
		{
			get
			{
				return this._PickingTYPE;
			}
			set
			{
				if ((this._PickingTYPE != value))
				{
					this.OnPickingTYPEChanging(value);
					this.SendPropertyChanging();
					this._PickingTYPE = value;
					this.SendPropertyChanged("PickingTYPE");
					this.OnPickingTYPEChanged();
				}
			}
		}
		
		/// <summary>
		/// Widest column in the class at 2000 characters; the setter performs no length check.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_MEMO", DbType="NVarChar(2000)")]
		public string MEMO
		{
			get
			{
				return this._MEMO;
			}
			set
			{
				if ((this._MEMO != value))
				{
					this.OnMEMOChanging(value);
					this.SendPropertyChanging();
					this._MEMO = value;
					this.SendPropertyChanged("MEMO");
					this.OnMEMOChanged();
				}
			}
		}
		
		/// <summary>
		/// Nullable, unlike MTIME, so a row can exist with no creation time at all.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_CreateTIME", DbType="DateTime")]
		public System.Nullable<System.DateTime> CreateTIME
		{
			get
			{
				return this._CreateTIME;
			}
			set
			{
				if ((this._CreateTIME != value))
				{
					this.OnCreateTIMEChanging(value);
					this.SendPropertyChanging();
					this._CreateTIME = value;
					this.SendPropertyChanged("CreateTIME");
					this.OnCreateTIMEChanged();
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_CreateUSER", DbType="NVarChar(40)")]
		public string CreateUSER
		{
			get
			{
				return this._CreateUSER;
			}
			set
			{
				if ((this._CreateUSER != value))
				{
					this.OnCreateUSERChanging(value);
					this.SendPropertyChanging();
					this._CreateUSER = value;
					this.SendPropertyChanged("CreateUSER");
					this.OnCreateUSERChanged();
				}
			}
		}
		
		/// <summary>
		/// Same 40-character width as the other code columns in this class.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_WorkPoint", DbType="NVarChar(40) NOT NULL", CanBeNull=false)]
		public string WorkPoint
		{
			get
			{
				return this._WorkPoint;
			}
			set
			{
				if ((this._WorkPoint != value))
				{
					this.OnWorkPointChanging(value);
					this.SendPropertyChanging();
					this._WorkPoint = value;
					this.SendPropertyChanged("WorkPoint");
					this.OnWorkPointChanged();
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_MUSER", DbType="NVarChar(40) NOT NULL", CanBeNull=false)]
		public string MUSER
		{
			get
			{
				return this._MUSER;
			}
			set
			{
				if ((this._MUSER != value))
				{
					this.OnMUSERChanging(value);
					this.SendPropertyChanging();
					this._MUSER = value;
					this.SendPropertyChanged("MUSER");
					this.OnMUSERChanged();
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_MUSERName", DbType="NVarChar(40) NOT NULL", CanBeNull=false)]
		public string MUSERName
		{
			get
			{
				return this._MUSERName;
			}
			set
			{
				if ((this._MUSERName != value))
				{
					this.OnMUSERNameChanging(value);
					this.SendPropertyChanging();
					this._MUSERName = value;
					this.SendPropertyChanged("MUSERName");
					this.OnMUSERNameChanged();
				}
			}
		}
		
		/// <summary>
		/// DateTime inequality looks only at ticks, so reassigning the same instant with a
		/// different Kind raises no notices.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_MTIME", DbType="DateTime NOT NULL")]
		public System.DateTime MTIME
		{
			get
			{
				return this._MTIME;
			}
			set
			{
				if ((this._MTIME != value))
				{
					this.OnMTIMEChanging(value);
					this.SendPropertyChanging();
					this._MTIME = value;
					this.SendPropertyChanged("MTIME");
					this.OnMTIMEChanged();
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_EATTRIBUTE1", DbType="NVarChar(40)")]
		public string EATTRIBUTE1
		{
			get
			{
				return this._EATTRIBUTE1;
			}
			set
			{
				if ((this._EATTRIBUTE1 != value))
				{
					this.OnEATTRIBUTE1Changing(value);
					this.SendPropertyChanging();
					this._EATTRIBUTE1 = value;
					this.SendPropertyChanged("EATTRIBUTE1");
					this.OnEATTRIBUTE1Changed();
				}
			}
		}
		
		/// <summary>
		/// The column holds at most one character; the setter accepts any string.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_ISALLINSTORAGE", DbType="NVarChar(1)")]
		public string ISALLINSTORAGE
		{
			get
			{
				return this._ISALLINSTORAGE;
			}
			set
			{
				if ((this._ISALLINSTORAGE != value))
				{
					this.OnISALLINSTORAGEChanging(value);
					this.SendPropertyChanging();
					this._ISALLINSTORAGE = value;
					this.SendPropertyChanged("ISALLINSTORAGE");
					this.OnISALLINSTORAGEChanged();
				}
			}
		}
		
		/// <summary>
		/// VarChar rather than NVarChar, so this column stores non-Unicode text, as do DDState and
		/// OutCategory.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_AuditMan", DbType="VarChar(40)")]
		public string AuditMan
		{
			get
			{
				return this._AuditMan;
			}
			set
			{
				if ((this._AuditMan != value))
				{
					this.OnAuditManChanging(value);
					this.SendPropertyChanging();
					this._AuditMan = value;
					this.SendPropertyChanged("AuditMan");
					this.OnAuditManChanged();
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_AuditTime", DbType="DateTime")]
		public System.Nullable<System.DateTime> AuditTime
		{
			get
			{
				return this._AuditTime;
			}
			set
			{
				if ((this._AuditTime != value))
				{
					this.OnAuditTimeChanging(value);
					this.SendPropertyChanging();
					this._AuditTime = value;
					this.SendPropertyChanged("AuditTime");
					this.OnAuditTimeChanged();
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_IsMROItem", DbType="Bit")]
		public System.Nullable<bool> IsMROItem
		{
			get
			{
				return this._IsMROItem;
			}
			set
			{
				// Lifted comparison on bool?: going from null to false is a change and fires both
				// notices, and null to null is not.
				if ((this._IsMROItem != value))
				{
					this.OnIsMROItemChanging(value);
					this.SendPropertyChanging();
					this._IsMROItem = value;
					this.SendPropertyChanged("IsMROItem");
					this.OnIsMROItemChanged();
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_DDState", DbType="VarChar(40)")]
		public string DDState
		{
			get
			{
				return this._DDState;
			}
			set
			{
				if ((this._DDState != value))
				{
					this.OnDDStateChanging(value);
					this.SendPropertyChanging();
					this._DDState = value;
					this.SendPropertyChanged("DDState");
					this.OnDDStateChanged();
				}
			}
		}
		
		/// <summary>
		/// Nullable int; the mapping itself places no limit on which integers are stored.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_IsPickingOrBack", DbType="Int")]
		public System.Nullable<int> IsPickingOrBack
		{
			get
			{
				return this._IsPickingOrBack;
			}
			set
			{
				if ((this._IsPickingOrBack != value))
				{
					this.OnIsPickingOrBackChanging(value);
					this.SendPropertyChanging();
					this._IsPickingOrBack = value;
					this.SendPropertyChanged("IsPickingOrBack");
					this.OnIsPickingOrBackChanged();
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_OutCategory", DbType="VarChar(40)")]
		public string OutCategory
		{
			get
			{
				return this._OutCategory;
			}
			set
			{
				if ((this._OutCategory != value))
				{
					this.OnOutCategoryChanging(value);
					this.SendPropertyChanging();
					this._OutCategory = value;
					this.SendPropertyChanged("OutCategory");
					this.OnOutCategoryChanged();
				}
			}
		}

		#region GeneratorIgnore

		/// <summary>
		/// Raised before each field write so the old value can still be read.
		/// </summary>
		public event PropertyChangingEventHandler PropertyChanging;
		
		public event PropertyChangedEventHandler PropertyChanged;
		
		/// <summary>
		/// Invokes handlers only when at least one is attached, passing the shared static
		/// arguments.
		/// </summary>
		protected virtual void SendPropertyChanging()
		{
			if ((this.PropertyChanging != null))
			{
				this.PropertyChanging(this, emptyChangingEventArgs);
			}
		}
		
		/// <summary>
		/// Builds new arguments carrying the given name on each call. The name comes from a literal
		/// in each setter, so it must match the property for binding to react.
		/// </summary>
		protected virtual void SendPropertyChanged(String propertyName)
		{
			if ((this.PropertyChanged != null))
			{
				this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}

		#endregion
	}
}
