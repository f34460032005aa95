/*
 * Maps rows of the dbo.ICSPOArrive table to objects for LINQ to SQL, with one property per column
 * and ID as the primary key. Each setter does work only when the new value differs from the stored
 * one. In that case it runs, in this order: the partial Changing hook, a PropertyChanging notice,
 * the field write, a PropertyChanged notice naming the property, and the partial Changed hook. The
 * Storage names in the column attributes let LINQ to SQL write the private fields directly when it
 * loads rows, so materializing a row raises none of these notices or hooks.
 */
using System;
using System.Data.Linq.Mapping;
using System.Data.Linq;
using System.Linq.Expressions;
using System.ComponentModel;
namespace BrilaTro.Entity
{
	[global::System.Data.Linq.Mapping.TableAttribute(Name="dbo.ICSPOArrive")]
	public partial class ICSPOArrive : INotifyPropertyChanging, INotifyPropertyChanged
	{
		
		/// <summary>
		/// One static instance is shared by every PropertyChanging notice from every ICSPOArrive.
		/// Its property name is fixed, so a changing handler learns that the object is about to
		/// change but not which property.
		/// </summary>
		private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);
		
		/// <summary>
		/// Backing field for the ID key column. LINQ to SQL fills it through the Storage mapping,
		/// bypassing the setter when a row is read.
		/// </summary>
		private string _ID;
		
		private string _ERPAutoid;
		
		private string _cCode;
		
		/// <summary>
		/// Nullable because the column allows NULL. A new object starts with no value here rather
		/// than zero.
		/// </summary>
		private System.Nullable<int> _irowno;
		
		private string _cVenCode;
		
		private string _cVenName;
		
		private string _cDepCode;
		
		private string _cDepName;
		
		private string _cWhCode;
		
		private string _cInvCode;
		
		/// <summary>
		/// A non-nullable decimal starts at 0, so a new row that never sets iQuantity is inserted
		/// with 0 rather than failing the NOT NULL rule.
		/// </summary>
		private decimal _iQuantity;
		
		private decimal _PackQty;
		
		private decimal _INQty;
		
		private string _MUser;
		
		/// <summary>
		/// Starts at DateTime.MinValue because the constructor sets nothing beyond calling
		/// OnCreated.
		/// </summary>
		private System.DateTime _MTime;
		
		private string _WorkPoint;
		
		private string _Batch;
		
		private string _ErpID;
		
		private string _POCode;
		
		private string _iPOsID;
		
		private string _Free1;
		
		private string _Free2;
		
		private string _Free3;
		
		private string _Free4;
		
		private string _Free5;
		
		private string _cBusType;
		
		private System.Nullable<System.DateTime> _cAuditDate;
		
		private System.Nullable<decimal> _iNum;
		
		private System.Nullable<int> _bGsp;
		
		private System.Nullable<int> _PORow;
		#region 扩展属性变更事件定义

		
		/// <summary>
		/// Partial hook run by the constructor. If no implementing declaration exists, the compiler
		/// removes the call entirely.
		/// </summary>
		partial void OnCreated();
		
		
		/// <summary>
		/// Each Changing hook receives the incoming value while the field still holds the old one.
		/// If an implementation throws here, no notice is raised and the field keeps its old value,
		/// because the hook runs first.
		/// </summary>
		partial void OnIDChanging(string value);
		
		
		partial void OnIDChanged();
		
		
		partial void OnERPAutoidChanging(string value);
		
		
		partial void OnERPAutoidChanged();
		
		
		partial void OncCodeChanging(string value);
		
		
		partial void OncCodeChanged();
		
		
		partial void OnIrownoChanging(System.Nullable<int> value);
		
		
		partial void OnIrownoChanged();
		
		
		partial void OncVenCodeChanging(string value);
		
		
		partial void OncVenCodeChanged();
		
		
		partial void OncVenNameChanging(string value);
		
		
		partial void OncVenNameChanged();
		
		
		partial void OncDepCodeChanging(string value);
		
		
		partial void OncDepCodeChanged();
		
		
		partial void OncDepNameChanging(string value);
		
		
		partial void OncDepNameChanged();
		
		
		partial void OncWhCodeChanging(string value);
		
		
		partial void OncWhCodeChanged();
		
		
		partial void OncInvCodeChanging(string value);
		
		
		partial void OncInvCodeChanged();
		
		
		partial void OniQuantityChanging(decimal value);
		
		
		partial void OniQuantityChanged();
		
		
		partial void OnPackQtyChanging(decimal value);
		
		
		partial void OnPackQtyChanged();
		
		
		partial void OnINQtyChanging(decimal value);
		
		
		partial void OnINQtyChanged();
		
		
		partial void OnMUserChanging(string value);
		
		
		partial void OnMUserChanged();
		
		
		partial void OnMTimeChanging(System.DateTime value);
		
		
		partial void OnMTimeChanged();
		
		
		partial void OnWorkPointChanging(string value);
		
		
		partial void OnWorkPointChanged();
		
		
		partial void OnBatchChanging(string value);
		
		
		partial void OnBatchChanged();
		
		
		partial void OnErpIDChanging(string value);
		
		
		partial void OnErpIDChanged();
		
		
		partial void OnPOCodeChanging(string value);
		
		
		partial void OnPOCodeChanged();
		
		
		partial void OniPOsIDChanging(string value);
		
		
		partial void OniPOsIDChanged();
		
		
		partial void OnFree1Changing(string value);
		
		
		partial void OnFree1Changed();
		
		
		partial void OnFree2Changing(string value);
		
		
		partial void OnFree2Changed();
		
		
		partial void OnFree3Changing(string value);
		
		
		partial void OnFree3Changed();
		
		
		partial void OnFree4Changing(string value);
		
		
		partial void OnFree4Changed();
		
		
		partial void OnFree5Changing(string value);
		
		
		partial void OnFree5Changed();
		
		
		partial void OncBusTypeChanging(string value);
		
		
		partial void OncBusTypeChanged();
		
		
		partial void OncAuditDateChanging(System.Nullable<System.DateTime> value);
		
		
		partial void OncAuditDateChanged();
		
		
		partial void OniNumChanging(System.Nullable<decimal> value);
		
		
		partial void OniNumChanged();
		
		
		partial void OnbGspChanging(System.Nullable<int> value);
		
		
		partial void OnbGspChanged();
		
		
		partial void OnPORowChanging(System.Nullable<int> value);
		
		
		partial void OnPORowChanged();
		#endregion
		
		
		/// <summary>
		/// Does nothing beyond the OnCreated hook, so every field keeps its type default until set:
		/// null strings, 0 decimals and DateTime.MinValue.
		/// </summary>
		public ICSPOArrive()
		{
			OnCreated();
		}
		
		/// <summary>
		/// The only primary key column here, so it is the identity LINQ to SQL uses to tell tracked
		/// ICSPOArrive rows apart.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_ID", DbType="NVarChar(50) NOT NULL", CanBeNull=false, IsPrimaryKey=true)]
		public string ID
		{
			get
			{
				return this._ID;
			}
			set
			{
				// String inequality compares contents ordinally, so assigning an equal string
				// raises nothing. Null and an empty string count as different, so switching
				// between them does fire both notices.
				if ((this._ID != value))
				{
					// The hook runs before the changing notice, so it sees the value before any
					// listener is told about the change.
					this.OnIDChanging(value);
					// This is raised before the field is overwritten, so a listener such as the
					// LINQ to SQL change tracker can still read and copy the old value.
					this.SendPropertyChanging();
					this._ID = value;
					// The name passed here is a literal, so renaming the property without updating
					// this string makes bound listeners miss the change.
					this.SendPropertyChanged("ID");
					this.OnIDChanged();
				}
			}
		}
		
		/// <summary>
		/// NOT NULL and CanBeNull=false, but the setter itself accepts null; the constraint only
		/// applies when the row reaches the database.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_ERPAutoid", DbType="NVarChar(50) NOT NULL", CanBeNull=false)]
		public string ERPAutoid
		{
			get
			{
				return this._ERPAutoid;
			}
			set
			{
				if ((this._ERPAutoid != value))
				{
					this.OnERPAutoidChanging(value);
					this.SendPropertyChanging();
					this._ERPAutoid = value;
					this.SendPropertyChanged("ERPAutoid");
					this.OnERPAutoidChanged();
				}
			}
		}
		
		/// <summary>
		/// No NOT NULL in the DbType, so null is a valid stored value here, unlike for ID,
		/// ERPAutoid, cInvCode, MUser and WorkPoint.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_cCode", DbType="NVarChar(50)")]
		public string cCode
		{
			get
			{
				return this._cCode;
			}
			set
			{
				if ((this._cCode != value))
				{
					this.OncCodeChanging(value);
					this.SendPropertyChanging();
					this._cCode = value;
					this.SendPropertyChanged("cCode");
					this.OncCodeChanged();
				}
			}
		}
		
		/// <summary>
		/// Uses the nullable-int irowno property with the OnIrownoChanging and OnIrownoChanged
		/// hooks.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_irowno", DbType="Int")]
		public System.Nullable<int> irowno
		{
			get
			{
				return this._irowno;
			}
			set
			{
				// Lifted comparison: null to 5 counts as a change, and null to null does not. Null
				// to 0 also counts as a change, so clearing and zeroing are not the same.
				if ((this._irowno != value))
				{
					this.OnIrownoChanging(value);
					this.SendPropertyChanging();
					this._irowno = value;
					this.SendPropertyChanged("irowno");
					this.OnIrownoChanged();
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_cVenCode", DbType="NVarChar(50)")]
		public string cVenCode
		{
			get
			{
				return this._cVenCode;
			}
			set
			{
				if ((this._cVenCode != value))
				{
					this.OncVenCodeChanging(value);
					this.SendPropertyChanging();
					this._cVenCode = value;
					this.SendPropertyChanged("cVenCode");
					this.OncVenCodeChanged();
				}
			}
		}
		
		/// <summary>
		/// The longest text column in this class apart from Free1–Free5. The setter does not check
		/// length against the 200-character width.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_cVenName", DbType="NVarChar(200)")]
		public string cVenName
		{
			get
			{
				return this._cVenName;
			}
			set
			{
				if ((this._cVenName != value))
				{
					this.OncVenNameChanging(value);
					this.SendPropertyChanging();
					this._cVenName = value;
					this.SendPropertyChanged("cVenName");
					this.OncVenNameChanged();
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_cDepCode", DbType="NVarChar(50)")]
		public string cDepCode
		{
			get
			{
				return this._cDepCode;
			}
			set
			{
				if ((this._cDepCode != value))
				{
					this.OncDepCodeChanging(value);
					this.SendPropertyChanging();
					this._cDepCode = value;
					this.SendPropertyChanged("cDepCode");
					this.OncDepCodeChanged();
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_cDepName", DbType="NVarChar(100)")]
		public string cDepName
		{
			get
			{
				return this._cDepName;
			}
			set
			{
				if ((this._cDepName != value))
				{
					this.OncDepNameChanging(value);
					this.SendPropertyChanging();
					this._cDepName = value;
					this.SendPropertyChanged("cDepName");
					this.OncDepNameChanged();
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_cWhCode", DbType="NVarChar(50)")]
		public string cWhCode
		{
			get
			{
				return this._cWhCode;
			}
			set
			{
				if ((this._cWhCode != value))
				{
					this.OncWhCodeChanging(value);
					this.SendPropertyChanging();
					this._cWhCode = value;
					this.SendPropertyChanged("cWhCode");
					this.OncWhCodeChanged();
				}
			}
		}
		
		/// <summary>
		/// The third string column marked CanBeNull=false, after ID and ERPAutoid.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_cInvCode", DbType="NVarChar(50) NOT NULL", CanBeNull=false)]
		public string cInvCode
		{
			get
			{
				return this._cInvCode;
			}
			set
			{
				if ((this._cInvCode != value))
				{
					this.OncInvCodeChanging(value);
					this.SendPropertyChanging();
					this._cInvCode = value;
					this.SendPropertyChanged("cInvCode");
					this.OncInvCodeChanged();
				}
			}
		}
		
		/// <summary>
		/// Decimal(18,6) holds at most 12 digits before the point and 6 after it.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_iQuantity", DbType="Decimal(18,6) NOT NULL")]
		public decimal iQuantity
		{
			get
			{
				return this._iQuantity;
			}
			set
			{
				// Decimal equality ignores scale. If the field holds 1.0m and 1.00m is assigned,
				// the values compare equal, so the field keeps 1.0m and no notice fires.
				if ((this._iQuantity != value))
				{
					this.OniQuantityChanging(value);
					this.SendPropertyChanging();
					this._iQuantity = value;
					this.SendPropertyChanged("iQuantity");
					this.OniQuantityChanged();
				}
			}
		}
		
		/// <summary>
		/// Same NOT NULL Decimal(18,6) mapping as iQuantity; an unset value is stored as 0.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_PackQty", DbType="Decimal(18,6) NOT NULL")]
		public decimal PackQty
		{
			get
			{
				return this._PackQty;
			}
			set
			{
				if ((this._PackQty != value))
				{
					this.OnPackQtyChanging(value);
					this.SendPropertyChanging();
					this._PackQty = value;
					this.SendPropertyChanged("PackQty");
					this.OnPackQtyChanged();
				}
			}
		}
		
		/// <summary>
		/// Third non-nullable quantity column, declared and notified exactly like iQuantity and
		/// PackQty.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_INQty", DbType="Decimal(18,6) NOT NULL")]
		public decimal INQty
		{
			get
			{
				return this._INQty;
			}
			set
			{
				if ((this._INQty != value))
				{
					this.OnINQtyChanging(value);
					this.SendPropertyChanging();
					this._INQty = value;
					this.SendPropertyChanged("INQty");
					this.OnINQtyChanged();
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_MUser", DbType="NVarChar(50) NOT NULL", CanBeNull=false)]
		public string MUser
		{
			get
			{
				return this._MUser;
			}
			set
			{
				if ((this._MUser != value))
				{
					this.OnMUserChanging(value);
					this.SendPropertyChanging();
					this._MUser = value;
					this.SendPropertyChanged("MUser");
					this.OnMUserChanged();
				}
			}
		}
		
		/// <summary>
		/// SQL Server's datetime type starts at 1753-01-01, so the DateTime.MinValue default on a
		/// new object is outside its range. A new row needs MTime assigned before it is inserted.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_MTime", DbType="DateTime NOT NULL")]
		public System.DateTime MTime
		{
			get
			{
				return this._MTime;
			}
			set
			{
				// DateTime inequality compares ticks only. Assigning the same instant with a
				// different Kind counts as no change, so the stored Kind stays as it was.
				if ((this._MTime != value))
				{
					this.OnMTimeChanging(value);
					this.SendPropertyChanging();
					this._MTime = value;
					this.SendPropertyChanged("MTime");
					this.OnMTimeChanged();
				}
			}
		}
		
		/// <summary>
		/// This table allows only ten characters for WorkPoint, fewer than LANTAVIAMaterial allows. A
		/// value that fits there can be too long here.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_WorkPoint", DbType="NVarChar(10) NOT NULL", CanBeNull=false)]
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
		
		/// <summary>
		/// Nullable text up to 100 characters; null and an empty string are distinct values for
		/// both the column and the setter check.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Batch", DbType="NVarChar(100)")]
		public string Batch
		{
			get
			{
				return this._Batch;
			}
			set
			{
				if ((this._Batch != value))
				{
					this.OnBatchChanging(value);
					this.SendPropertyChanging();
					this._Batch = value;
					this.SendPropertyChanged("Batch");
					this.OnBatchChanged();
				}
			}
		}

		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_ErpID", DbType="NVarChar(50)")]
		public string ErpID
		{
			get
			{
				return this._ErpID;
			}
			set
			{
				if ((this._ErpID != value))
				{
					this.OnErpIDChanging(value);
					this.SendPropertyChanging();
					this._ErpID = value;
					this.SendPropertyChanged("ErpID");
					this.OnErpIDChanged();
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_POCode", DbType="NVarChar(50)")]
		public string POCode
		{
			get
			{
				return this._POCode;
			}
			set
			{
				if ((this._POCode != value))
				{
					this.OnPOCodeChanging(value);
					this.SendPropertyChanging();
					this._POCode = value;
					this.SendPropertyChanged("POCode");
					this.OnPOCodeChanged();
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_iPOsID", DbType="NVarChar(50)")]
		public string iPOsID
		{
			get
			{
				return this._iPOsID;
			}
			set
			{
				if ((this._iPOsID != value))
				{
					this.OniPOsIDChanging(value);
					this.SendPropertyChanging();
					this._iPOsID = value;
					this.SendPropertyChanged("iPOsID");
					this.OniPOsIDChanged();
				}
			}
		}
		
		/// <summary>
		/// Free1 through Free5 share one mapping: nullable NVarChar(500) with identical setter
		/// logic.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Free1", DbType="NVarChar(500)")]
		public string Free1
		{
			get
			{
				return this._Free1;
			}
			set
			{
				if ((this._Free1 != value))
				{
					this.OnFree1Changing(value);
					this.SendPropertyChanging();
					this._Free1 = value;
					this.SendPropertyChanged("Free1");
					this.OnFree1Changed();
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Free2", DbType="NVarChar(500)")]
		public string Free2
		{
			get
			{
				return this._Free2;
			}
			set
			{
				if ((this._Free2 != value))
				{
					this.OnFree2Changing(value);
					this.SendPropertyChanging();
					this._Free2 = value;
					this.SendPropertyChanged("Free2");
					this.OnFree2Changed();
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Free3", DbType="NVarChar(500)")]
		public string Free3
		{
			get
			{
				return this._Free3;
			}
			set
			{
				if ((this._Free3 != value))
				{
					this.OnFree3Changing(value);
					this.SendPropertyChanging();
					this._Free3 = value;
					this.SendPropertyChanged("Free3");
					this.OnFree3Changed();
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Free4", DbType="NVarChar(500)")]
		public string Free4
		{
			get
			{
				return this._Free4;
			}
			set
			{
				if ((this._Free4 != value))
				{
					this.OnFree4Changing(value);
					this.SendPropertyChanging();
					this._Free4 = value;
					this.SendPropertyChanged("Free4");
					this.OnFree4Changed();
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Free5", DbType="NVarChar(500)")]
		public string Free5
		{
			get
			{
				return this._Free5;
			}
			set
			{
				if ((this._Free5 != value))
				{
					this.OnFree5Changing(value);
					this.SendPropertyChanging();
					this._Free5 = value;
					this.SendPropertyChanged("Free5");
					this.OnFree5Changed();
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_cBusType", DbType="NVarChar(50)")]
		public string cBusType
		{
			get
			{
				return this._cBusType;
			}
			set
			{
				if ((this._cBusType != value))
				{
					this.OncBusTypeChanging(value);
					this.SendPropertyChanging();
					this._cBusType = value;
					this.SendPropertyChanged("cBusType");
					this.OncBusTypeChanged();
				}
			}
		}
		
		/// <summary>
		/// Nullable datetime: null means no value, and moving between null and a date fires both
		/// notices.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_cAuditDate", DbType="DateTime")]
		public System.Nullable<System.DateTime> cAuditDate
		{
			get
			{
				return this._cAuditDate;
			}
			set
			{
				if ((this._cAuditDate != value))
				{
					this.OncAuditDateChanging(value);
					this.SendPropertyChanging();
					this._cAuditDate = value;
					this.SendPropertyChanged("cAuditDate");
					this.OncAuditDateChanged();
				}
			}
		}
		
		/// <summary>
		/// Nullable counterpart of the quantity columns with the same Decimal(18,6) precision. Null
		/// and 0 are distinct here, unlike in iQuantity, PackQty and INQty.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_iNum", DbType="Decimal(18,6)")]
		public System.Nullable<decimal> iNum
		{
			get
			{
				return this._iNum;
			}
			set
			{
				if ((this._iNum != value))
				{
					this.OniNumChanging(value);
					this.SendPropertyChanging();
					this._iNum = value;
					this.SendPropertyChanged("iNum");
					this.OniNumChanged();
				}
			}
		}
		
		/// <summary>
		/// Nullable int column; the mapping puts no range on it beyond the Int type.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_bGsp", DbType="Int")]
		public System.Nullable<int> bGsp
		{
			get
			{
				return this._bGsp;
			}
			set
			{
				if ((this._bGsp != value))
				{
					this.OnbGspChanging(value);
					this.SendPropertyChanging();
					this._bGsp = value;
					this.SendPropertyChanged("bGsp");
					this.OnbGspChanged();
				}
			}
		}
		
		/// <summary>
		/// Nullable int column, compared with the same lifted inequality as irowno.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_PORow", DbType="Int")]
		public System.Nullable<int> PORow
		{
			get
			{
				return this._PORow;
			}
			set
			{
				if ((this._PORow != value))
				{
					this.OnPORowChanging(value);
					this.SendPropertyChanging();
					this._PORow = value;
					this.SendPropertyChanged("PORow");
					this.OnPORowChanged();
				}
			}
		}

		#region GeneratorIgnore

		/// <summary>
		/// Raised with the shared argument object before any field is written. Subscribers receive
		/// no property name.
		/// </summary>
		public event PropertyChangingEventHandler PropertyChanging;
		
		public event PropertyChangedEventHandler PropertyChanged;
		
		/// <summary>
		/// Does nothing when no handler is attached. Virtual, so a derived class can change how the
		/// pre-change notice is raised.
		/// </summary>
		protected virtual void SendPropertyChanging()
		{
			if ((this.PropertyChanging != null))
			{
				this.PropertyChanging(this, emptyChangingEventArgs);
			}
		}
		
		/// <summary>
		/// Unlike SendPropertyChanging, this allocates fresh arguments on each call so that
		/// handlers receive the name of the property that changed.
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
#pragma warning restore 1591
