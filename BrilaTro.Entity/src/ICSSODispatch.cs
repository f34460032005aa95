/*
 * Maps one row of the dbo.ICSSODispatch table to an object for LINQ to SQL. Each public property
 * is bound to a column through its attribute and stores its value in a matching private field.
 * Every setter first compares the new value with the stored one and does nothing if they are
 * equal. Otherwise it raises PropertyChanging, assigns the field, then raises PropertyChanged with
 * the property's name, so a change tracker can see the object before and after each edit. The ID
 * column is generated by the database and read back after an insert.
 */
using System;
using System.ComponentModel;
using System.Data.Linq;
using System.Data.Linq.Mapping;


namespace BrilaTro.Entity
{
	/// <summary>
	/// Binds the class to the dbo.ICSSODispatch table, so a DataContext can query, insert and
	/// update rows of it as instances of this type.
	/// </summary>
	[global::System.Data.Linq.Mapping.TableAttribute(Name="dbo.ICSSODispatch")]
	public class ICSSODispatch : INotifyPropertyChanging, INotifyPropertyChanged
	{
		
		/// <summary>
		/// One shared, read-only-in-practice instance is passed for every PropertyChanging event,
		/// so listeners learn only that some property is about to change, not which one; this
		/// avoids allocating new args on each set.
		/// </summary>
		private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);
		
		/// <summary>
		/// Each underscore field is the Storage target named in its property's column attribute, so
		/// LINQ to SQL can fill it directly when materializing a row without going through the
		/// setter or raising events.
		/// </summary>
		private int _ID;
		
		private string _DispatchCode;
		
		private string _DispatchRow;
		
		private string _SOCode;
		
		private string _SORow;
		
		private string _CusCode;
		
		private string _CusName;
		
		private string _SalesOrganization;
		
		private string _Type;
		
		private string _Class;
		
		/// <summary>
		/// DateTime fields start at DateTime.MinValue on a new instance, which is earlier than the
		/// SQL Server datetime type can hold, so the NOT NULL date columns need real values before
		/// an insert.
		/// </summary>
		private System.DateTime _ArriveDate;
		
		private string _Term1;
		
		private string _Term2;
		
		private string _Send;
		
		private string _Sale;
		
		private string _InvCode;
		
		private string _WHCode;
		
		/// <summary>
		/// Quantity is a non-nullable decimal and starts at zero, while HasQuantity and iNum are
		/// Nullable decimals that start as null, matching columns that allow NULL.
		/// </summary>
		private decimal _Quantity;
		
		private System.Nullable<decimal> _HasQuantity;
		
		private string _ComUnitCode;
		
		private string _Sign;
		
		private string _VoucherNO;
		
		private string _VoucherRow;
		
		private string _Year;
		
		private System.DateTime _VoucherDate;
		
		private string _Status;
		
		private string _MUSER;
		
		private string _MUSERName;
		
		private System.DateTime _MTIME;
		
		private string _WorkPoint;
		
		private string _EATTRIBUTE1;
		
		private string _cBatch;
		
		private System.Nullable<decimal> _iNum;
		
		/// <summary>
		/// The empty constructor leaves every field at its default: strings null, decimals zero,
		/// dates at DateTime.MinValue and nullable decimals null.
		/// </summary>
		public ICSSODispatch()
		{
		}

		/// <summary>
		/// The key is an identity column filled by the database; IsDbGenerated keeps it out of the
		/// INSERT, and AutoSync.OnInsert reads the generated number back into _ID once the insert
		/// is submitted.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_ID", AutoSync=AutoSync.OnInsert, DbType="Int NOT NULL IDENTITY", IsPrimaryKey=true, IsDbGenerated=true)]
		public int ID
		{
			get
			{
				return this._ID;
			}
			set
			{
				// Setting a property to the value it already holds skips both events, so the
				// change tracker does not mark the row as modified for no-op assignments.
				if ((this._ID != value))
				{
					// Changing is raised before the field is overwritten so a listener can still
					// see the old value, and Changed after, when the new one is in place; swapping
					// the two calls would break that order.
					this.SendPropertyChanging();
					this._ID = value;
					this.SendPropertyChanged("ID");
				}
			}
		}
		
		/// <summary>
		/// CanBeNull=false and NOT NULL mark the column as required; the setter itself stores null
		/// without complaint, so the constraint is enforced only by the mapping and the database.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_DispatchCode", DbType="NVarChar(50) NOT NULL", CanBeNull=false)]
		public string DispatchCode
		{
			get
			{
				return this._DispatchCode;
			}
			set
			{
				if ((this._DispatchCode != value))
				{
					this.SendPropertyChanging();
					this._DispatchCode = value;
					this.SendPropertyChanged("DispatchCode");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_DispatchRow", DbType="NVarChar(50) NOT NULL", CanBeNull=false)]
		public string DispatchRow
		{
			get
			{
				return this._DispatchRow;
			}
			set
			{
				if ((this._DispatchRow != value))
				{
					this.SendPropertyChanging();
					this._DispatchRow = value;
					this.SendPropertyChanged("DispatchRow");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_SOCode", DbType="NVarChar(50) NOT NULL", CanBeNull=false)]
		public string SOCode
		{
			get
			{
				return this._SOCode;
			}
			set
			{
				if ((this._SOCode != value))
				{
					this.SendPropertyChanging();
					this._SOCode = value;
					this.SendPropertyChanged("SOCode");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_SORow", DbType="NVarChar(50) NOT NULL", CanBeNull=false)]
		public string SORow
		{
			get
			{
				return this._SORow;
			}
			set
			{
				if ((this._SORow != value))
				{
					this.SendPropertyChanging();
					this._SORow = value;
					this.SendPropertyChanged("SORow");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_CusCode", DbType="NVarChar(50) NOT NULL", CanBeNull=false)]
		public string CusCode
		{
			get
			{
				return this._CusCode;
			}
			set
			{
				if ((this._CusCode != value))
				{
					this.SendPropertyChanging();
					this._CusCode = value;
					this.SendPropertyChanged("CusCode");
				}
			}
		}
		
		/// <summary>
		/// CusName allows up to 500 characters, wider than the 50 used by most other text columns
		/// in this table.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_CusName", DbType="NVarChar(500) NOT NULL", CanBeNull=false)]
		public string CusName
		{
			get
			{
				return this._CusName;
			}
			set
			{
				if ((this._CusName != value))
				{
					this.SendPropertyChanging();
					this._CusName = value;
					this.SendPropertyChanged("CusName");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_SalesOrganization", DbType="NVarChar(50) NOT NULL", CanBeNull=false)]
		public string SalesOrganization
		{
			get
			{
				return this._SalesOrganization;
			}
			set
			{
				if ((this._SalesOrganization != value))
				{
					this.SendPropertyChanging();
					this._SalesOrganization = value;
					this.SendPropertyChanged("SalesOrganization");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Type", DbType="NVarChar(50) NOT NULL", CanBeNull=false)]
		public string Type
		{
			get
			{
				return this._Type;
			}
			set
			{
				if ((this._Type != value))
				{
					this.SendPropertyChanging();
					this._Type = value;
					this.SendPropertyChanged("Type");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Class", DbType="NVarChar(50) NOT NULL", CanBeNull=false)]
		public string Class
		{
			get
			{
				return this._Class;
			}
			set
			{
				if ((this._Class != value))
				{
					this.SendPropertyChanging();
					this._Class = value;
					this.SendPropertyChanged("Class");
				}
			}
		}
		
		/// <summary>
		/// For DateTime properties the != test compares ticks only, so assigning the same moment
		/// with a different DateTimeKind does not raise any event.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_ArriveDate", DbType="DateTime NOT NULL")]
		public System.DateTime ArriveDate
		{
			get
			{
				return this._ArriveDate;
			}
			set
			{
				if ((this._ArriveDate != value))
				{
					this.SendPropertyChanging();
					this._ArriveDate = value;
					this.SendPropertyChanged("ArriveDate");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Term1", DbType="NVarChar(50) NOT NULL", CanBeNull=false)]
		public string Term1
		{
			get
			{
				return this._Term1;
			}
			set
			{
				if ((this._Term1 != value))
				{
					this.SendPropertyChanging();
					this._Term1 = value;
					this.SendPropertyChanged("Term1");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Term2", DbType="NVarChar(50) NOT NULL", CanBeNull=false)]
		public string Term2
		{
			get
			{
				return this._Term2;
			}
			set
			{
				if ((this._Term2 != value))
				{
					this.SendPropertyChanging();
					this._Term2 = value;
					this.SendPropertyChanged("Term2");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Send", DbType="NVarChar(50) NOT NULL", CanBeNull=false)]
		public string Send
		{
			get
			{
				return this._Send;
			}
			set
			{
				if ((this._Send != value))
				{
					this.SendPropertyChanging();
					this._Send = value;
					this.SendPropertyChanged("Send");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Sale", DbType="NVarChar(50) NOT NULL", CanBeNull=false)]
		public string Sale
		{
			get
			{
				return this._Sale;
			}
			set
			{
				if ((this._Sale != value))
				{
					this.SendPropertyChanging();
					this._Sale = value;
					this.SendPropertyChanged("Sale");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_InvCode", DbType="NVarChar(50) NOT NULL", CanBeNull=false)]
		public string InvCode
		{
			get
			{
				return this._InvCode;
			}
			set
			{
				if ((this._InvCode != value))
				{
					this.SendPropertyChanging();
					this._InvCode = value;
					this.SendPropertyChanged("InvCode");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_WHCode", DbType="NVarChar(50) NOT NULL", CanBeNull=false)]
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
					this.SendPropertyChanging();
					this._WHCode = value;
					this.SendPropertyChanged("WHCode");
				}
			}
		}
		
		/// <summary>
		/// Decimal(18,3) keeps three digits after the point and at most fifteen before it; a value
		/// such as 12.3456 is stored with three decimals.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Quantity", DbType="Decimal(18,3) NOT NULL")]
		public decimal Quantity
		{
			get
			{
				return this._Quantity;
			}
			set
			{
				// Decimal equality ignores scale, so assigning 5.00m when 5.0m is held counts as
				// no change and raises nothing.
				if ((this._Quantity != value))
				{
					this.SendPropertyChanging();
					this._Quantity = value;
					this.SendPropertyChanged("Quantity");
				}
			}
		}
		
		/// <summary>
		/// HasQuantity is optional in the database; null is a distinct state from zero here.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_HasQuantity", DbType="Decimal(18,3)")]
		public System.Nullable<decimal> HasQuantity
		{
			get
			{
				return this._HasQuantity;
			}
			set
			{
				// With Nullable<decimal>, two nulls compare equal and null versus any number
				// compares unequal, so setting null over null is a no-op while setting null over 0
				// raises both events.
				if ((this._HasQuantity != value))
				{
					this.SendPropertyChanging();
					this._HasQuantity = value;
					this.SendPropertyChanged("HasQuantity");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_ComUnitCode", DbType="NVarChar(50) NOT NULL", CanBeNull=false)]
		public string ComUnitCode
		{
			get
			{
				return this._ComUnitCode;
			}
			set
			{
				if ((this._ComUnitCode != value))
				{
					this.SendPropertyChanging();
					this._ComUnitCode = value;
					this.SendPropertyChanged("ComUnitCode");
				}
			}
		}
		
		/// <summary>
		/// Char(5) is a fixed-length column; SQL Server pads shorter strings with trailing spaces,
		/// so a value read back can differ from the one set and then compare unequal in this
		/// setter.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Sign", DbType="Char(5) NOT NULL", CanBeNull=false)]
		public string Sign
		{
			get
			{
				return this._Sign;
			}
			set
			{
				if ((this._Sign != value))
				{
					this.SendPropertyChanging();
					this._Sign = value;
					this.SendPropertyChanged("Sign");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_VoucherNO", DbType="NVarChar(50) NOT NULL", CanBeNull=false)]
		public string VoucherNO
		{
			get
			{
				return this._VoucherNO;
			}
			set
			{
				if ((this._VoucherNO != value))
				{
					this.SendPropertyChanging();
					this._VoucherNO = value;
					this.SendPropertyChanged("VoucherNO");
				}
			}
		}
		
		/// <summary>
		/// VoucherRow is stored as fixed-length Char(5), unlike DispatchRow and SORow, which are
		/// NVarChar(50).
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_VoucherRow", DbType="Char(5) NOT NULL", CanBeNull=false)]
		public string VoucherRow
		{
			get
			{
				return this._VoucherRow;
			}
			set
			{
				if ((this._VoucherRow != value))
				{
					this.SendPropertyChanging();
					this._VoucherRow = value;
					this.SendPropertyChanged("VoucherRow");
				}
			}
		}
		
		/// <summary>
		/// Year is also a fixed-length Char(5) string rather than a numeric or date column, so any
		/// comparisons on it are text comparisons.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Year", DbType="Char(5) NOT NULL", CanBeNull=false)]
		public string Year
		{
			get
			{
				return this._Year;
			}
			set
			{
				if ((this._Year != value))
				{
					this.SendPropertyChanging();
					this._Year = value;
					this.SendPropertyChanged("Year");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_VoucherDate", DbType="DateTime NOT NULL")]
		public System.DateTime VoucherDate
		{
			get
			{
				return this._VoucherDate;
			}
			set
			{
				if ((this._VoucherDate != value))
				{
					this.SendPropertyChanging();
					this._VoucherDate = value;
					this.SendPropertyChanged("VoucherDate");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Status", DbType="NVarChar(50) NOT NULL", CanBeNull=false)]
		public string Status
		{
			get
			{
				return this._Status;
			}
			set
			{
				if ((this._Status != value))
				{
					this.SendPropertyChanging();
					this._Status = value;
					this.SendPropertyChanged("Status");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_MUSER", DbType="NVarChar(50) NOT NULL", CanBeNull=false)]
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
					this.SendPropertyChanging();
					this._MUSER = value;
					this.SendPropertyChanged("MUSER");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_MUSERName", DbType="NVarChar(50) NOT NULL", CanBeNull=false)]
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
					this.SendPropertyChanging();
					this._MUSERName = value;
					this.SendPropertyChanged("MUSERName");
				}
			}
		}
		
		/// <summary>
		/// MTIME is a required datetime column; like the other dates, it must be set before saving
		/// a new row.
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
					this.SendPropertyChanging();
					this._MTIME = value;
					this.SendPropertyChanged("MTIME");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_WorkPoint", DbType="NVarChar(50) NOT NULL", CanBeNull=false)]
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
					this.SendPropertyChanging();
					this._WorkPoint = value;
					this.SendPropertyChanged("WorkPoint");
				}
			}
		}
		
		/// <summary>
		/// EATTRIBUTE1 has no NOT NULL and no CanBeNull=false, so null is a valid stored value for
		/// it.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_EATTRIBUTE1", DbType="NVarChar(50)")]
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
					this.SendPropertyChanging();
					this._EATTRIBUTE1 = value;
					this.SendPropertyChanged("EATTRIBUTE1");
				}
			}
		}
		
		/// <summary>
		/// cBatch maps to VarChar rather than NVarChar, so the column stores non-Unicode text, and
		/// characters outside the database code page may not survive a round trip.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_cBatch", DbType="VarChar(50)")]
		public string cBatch
		{
			get
			{
				return this._cBatch;
			}
			set
			{
				if ((this._cBatch != value))
				{
					this.SendPropertyChanging();
					this._cBatch = value;
					this.SendPropertyChanged("cBatch");
				}
			}
		}
		
		/// <summary>
		/// iNum is a nullable Decimal(18,3), stored with the same precision and scale as Quantity.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_iNum", DbType="Decimal(18,3)")]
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
					this.SendPropertyChanging();
					this._iNum = value;
					this.SendPropertyChanged("iNum");
				}
			}
		}
		
		/// <summary>
		/// LINQ to SQL subscribes to this event to learn that the object is about to be modified,
		/// which lets it keep the original values for building the UPDATE.
		/// </summary>
		public event PropertyChangingEventHandler PropertyChanging;
		
		/// <summary>
		/// Raised after a value has changed, carrying the property name; data-bound UI and other
		/// listeners use it to refresh.
		/// </summary>
		public event PropertyChangedEventHandler PropertyChanged;
		
		/// <summary>
		/// Virtual so a derived class can add behavior around the notification; every setter calls
		/// it just before assigning its field.
		/// </summary>
		protected virtual void SendPropertyChanging()
		{
			// With no subscribers the event field is null, and the check prevents a
			// NullReferenceException when the object is used outside a DataContext.
			if ((this.PropertyChanging != null))
			{
				// Passes the shared args with an empty property name, so every listener sees the
				// same object no matter which property is changing.
				this.PropertyChanging(this, emptyChangingEventArgs);
			}
		}
		
		/// <summary>
		/// Called by each setter after assignment with the property's name as a string literal, so
		/// renaming a property requires updating that literal to keep notifications accurate.
		/// </summary>
		protected virtual void SendPropertyChanged(String propertyName)
		{
			if ((this.PropertyChanged != null))
			{
				// A new PropertyChangedEventArgs is created on each call because, unlike the
				// changing event, it carries the specific property name.
				this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}
	}
}
