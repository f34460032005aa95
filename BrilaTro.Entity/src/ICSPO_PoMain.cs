/*
 * Maps one row of the dbo.ICSPO_PoMain table to a LINQ to SQL entity, with each column held in a
 * private field and exposed through a property whose Column attribute gives the database type and
 * nullability. Every setter follows the same sequence: compare the incoming value with the field,
 * and only when it differs raise PropertyChanging, store the value, then raise PropertyChanged
 * with the property's name. A DataContext subscribes to PropertyChanging to capture a row's
 * original values just before its first edit, so that on submit it can write only the altered
 * columns. Rows loaded from the database are written straight into the fields named by Storage, so
 * reading rows raises no events.
 */
using System;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using System.ComponentModel;

namespace BrilaTro.Entity
{
	/// <summary>
	/// The Table attribute binds the class to that table; members without a Column attribute, such
	/// as the two events, are not persisted.
	/// </summary>
	[Table(Name="dbo.ICSPO_PoMain")]
	public class ICSPO_PoMain : INotifyPropertyChanging, INotifyPropertyChanged
	{
		
		/// <summary>
		/// A single instance, created once and shared by every entity and every property, is passed
		/// to all PropertyChanging handlers. Raising the event therefore allocates nothing, but
		/// handlers cannot learn from these args which property is about to change; the name
		/// arrives only with the later PropertyChanged.
		/// </summary>
		private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);
		
		/// <summary>
		/// Each field is the storage target named in its property's Column attribute; LINQ to SQL
		/// reads and writes these fields directly when materializing or refreshing a row, bypassing
		/// the setters and their events.
		/// </summary>
		private string _ID;
		
		private string _POCode;
		
		private string _PORow;
		
		/// <summary>
		/// PODate is a value type, so a new instance holds DateTime.MinValue here until it is
		/// assigned. That is earlier than the first date a SQL Server datetime column accepts
		/// (1753), so a real date must be set before the row is inserted.
		/// </summary>
		private System.DateTime _PODate;
		
		private string _VenCode;
		
		private string _VenName;
		
		private string _PersonCode;
		
		private string _PersonName;
		
		private string _GroupCode;
		
		private string _GroupName;
		
		private string _POType;
		
		private string _ProjectType;
		
		private string _SubjectCode;
		
		private string _CurrencyName;
		
		private string _InvCode;
		
		private string _ORDERNO;
		
		/// <summary>
		/// Nullable fields map to columns without NOT NULL; a null here round-trips as database
		/// NULL.
		/// </summary>
		private System.Nullable<decimal> _Price;
		
		private System.Nullable<decimal> _PriceQuantity;
		
		private string _WHCode;
		
		private string _Status;
		
		private string _CreatePerson;
		
		/// <summary>
		/// Quantity is a plain decimal matching its NOT NULL column, so a new instance starts at 0
		/// rather than null.
		/// </summary>
		private decimal _Quantity;
		
		private System.Nullable<decimal> _INQty;
		
		private string _ISUrgent;
		
		private string _ServerModel;
		
		private string _ReleaseState;
		
		private System.Nullable<System.DateTime> _PreArriveDate;
		
		private System.Nullable<System.DateTime> _ArriveDate;
		
		private string _Free1;
		
		private System.Nullable<int> _Free2;
		
		private System.Nullable<decimal> _Free3;
		
		private System.Nullable<decimal> _Free4;
		
		private string _Free5;
		
		private string _WorkPoint;
		
		private System.Nullable<System.DateTime> _ReleaseDate;
		
		private System.Nullable<int> _VersionStatus;
		
		private string _SOCode;
		
		private string _SORow;
		
		private string _PayCode;
		
		private string _MUSER;
		
		private string _MUSERName;
		
		private System.Nullable<System.DateTime> _MTIME;
		
    /// <summary>
    /// The parameterless constructor lets LINQ to SQL create instances when reading rows. It sets
    /// nothing, so every field starts at its type's default: null for strings and nullables.
    /// </summary>
    public ICSPO_PoMain()
    {
    }
		
		/// <summary>
		/// IsPrimaryKey makes ID the identity LINQ to SQL uses to match tracked objects to rows. A
		/// DataContext refuses to submit a changed key on an entity it already tracks.
		/// CanBeNull=false is declared only in the mapping; the setter itself accepts null.
		/// </summary>
		[Column(Storage="_ID", DbType="NVarChar(50) NOT NULL", CanBeNull=false, IsPrimaryKey=true)]
		public string ID
		{
			get
			{
				return this._ID;
			}
			set
			{
				// String != compares contents ordinally, so assigning an equal but distinct string
				// raises no events. Assigning null to a field that is already null also counts as
				// no change.
				if ((this._ID != value))
				{
					// PropertyChanging must fire while the field still holds the old value,
					// because a tracking DataContext copies the entity's original state in that
					// handler. Assigning first would record the new value as the original, and the
					// change could go unsaved.
					this.SendPropertyChanging();
					this._ID = value;
					this.SendPropertyChanged("ID");
				}
			}
		}
		
		[Column(Storage="_POCode", DbType="NVarChar(50) NOT NULL", CanBeNull=false)]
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
					this.SendPropertyChanging();
					this._POCode = value;
					this.SendPropertyChanged("POCode");
				}
			}
		}
		
		[Column(Storage="_PORow", DbType="NVarChar(50)")]
		public string PORow
		{
			get
			{
				return this._PORow;
			}
			set
			{
				if ((this._PORow != value))
				{
					this.SendPropertyChanging();
					this._PORow = value;
					this.SendPropertyChanged("PORow");
				}
			}
		}
		
		[Column(Storage="_PODate", DbType="DateTime NOT NULL")]
		public System.DateTime PODate
		{
			get
			{
				return this._PODate;
			}
			set
			{
				if ((this._PODate != value))
				{
					this.SendPropertyChanging();
					this._PODate = value;
					this.SendPropertyChanged("PODate");
				}
			}
		}
		
		[Column(Storage="_VenCode", DbType="NVarChar(50) NOT NULL", CanBeNull=false)]
		public string VenCode
		{
			get
			{
				return this._VenCode;
			}
			set
			{
				if ((this._VenCode != value))
				{
					this.SendPropertyChanging();
					this._VenCode = value;
					this.SendPropertyChanged("VenCode");
				}
			}
		}
		
		[Column(Storage="_VenName", DbType="NVarChar(200) NOT NULL", CanBeNull=false)]
		public string VenName
		{
			get
			{
				return this._VenName;
			}
			set
			{
				if ((this._VenName != value))
				{
					this.SendPropertyChanging();
					this._VenName = value;
					this.SendPropertyChanged("VenName");
				}
			}
		}
		
		[Column(Storage="_PersonCode", DbType="NVarChar(50)")]
		public string PersonCode
		{
			get
			{
				return this._PersonCode;
			}
			set
			{
				if ((this._PersonCode != value))
				{
					this.SendPropertyChanging();
					this._PersonCode = value;
					this.SendPropertyChanged("PersonCode");
				}
			}
		}
		
		[Column(Storage="_PersonName", DbType="NVarChar(50)")]
		public string PersonName
		{
			get
			{
				return this._PersonName;
			}
			set
			{
				if ((this._PersonName != value))
				{
					this.SendPropertyChanging();
					this._PersonName = value;
					this.SendPropertyChanged("PersonName");
				}
			}
		}
		
		[Column(Storage="_GroupCode", DbType="NVarChar(50)")]
		public string GroupCode
		{
			get
			{
				return this._GroupCode;
			}
			set
			{
				if ((this._GroupCode != value))
				{
					this.SendPropertyChanging();
					this._GroupCode = value;
					this.SendPropertyChanged("GroupCode");
				}
			}
		}
		
		[Column(Storage="_GroupName", DbType="NVarChar(100)")]
		public string GroupName
		{
			get
			{
				return this._GroupName;
			}
			set
			{
				if ((this._GroupName != value))
				{
					this.SendPropertyChanging();
					this._GroupName = value;
					this.SendPropertyChanged("GroupName");
				}
			}
		}
		
		[Column(Storage="_POType", DbType="NVarChar(50)")]
		public string POType
		{
			get
			{
				return this._POType;
			}
			set
			{
				if ((this._POType != value))
				{
					this.SendPropertyChanging();
					this._POType = value;
					this.SendPropertyChanged("POType");
				}
			}
		}
		
		[Column(Storage="_ProjectType", DbType="NVarChar(50)")]
		public string ProjectType
		{
			get
			{
				return this._ProjectType;
			}
			set
			{
				if ((this._ProjectType != value))
				{
					this.SendPropertyChanging();
					this._ProjectType = value;
					this.SendPropertyChanged("ProjectType");
				}
			}
		}
		
		[Column(Storage="_SubjectCode", DbType="NVarChar(50)")]
		public string SubjectCode
		{
			get
			{
				return this._SubjectCode;
			}
			set
			{
				if ((this._SubjectCode != value))
				{
					this.SendPropertyChanging();
					this._SubjectCode = value;
					this.SendPropertyChanged("SubjectCode");
				}
			}
		}
		
		[Column(Storage="_CurrencyName", DbType="NVarChar(50)")]
		public string CurrencyName
		{
			get
			{
				return this._CurrencyName;
			}
			set
			{
				if ((this._CurrencyName != value))
				{
					this.SendPropertyChanging();
					this._CurrencyName = value;
					this.SendPropertyChanged("CurrencyName");
				}
			}
		}
		
		[Column(Storage="_InvCode", DbType="NVarChar(60) NOT NULL", CanBeNull=false)]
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
		
		[Column(Storage="_ORDERNO", DbType="NVarChar(50) NOT NULL", CanBeNull=false)]
		public string ORDERNO
		{
			get
			{
				return this._ORDERNO;
			}
			set
			{
				if ((this._ORDERNO != value))
				{
					this.SendPropertyChanging();
					this._ORDERNO = value;
					this.SendPropertyChanged("ORDERNO");
				}
			}
		}
		
		/// <summary>
		/// Decimal(18,3) holds at most three decimal places, so a value with more places is not
		/// stored exactly. The object keeps the longer in-memory value until the row is reloaded.
		/// </summary>
		[Column(Storage="_Price", DbType="Decimal(18,3)")]
		public System.Nullable<decimal> Price
		{
			get
			{
				return this._Price;
			}
			set
			{
				// For nullable decimals the lifted != treats two nulls as equal and null versus
				// any number as different. Decimal equality ignores scale, so setting 1.50 when
				// the field holds 1.5 raises nothing, and the field keeps 1.5.
				if ((this._Price != value))
				{
					this.SendPropertyChanging();
					this._Price = value;
					this.SendPropertyChanged("Price");
				}
			}
		}
		
		[Column(Storage="_PriceQuantity", DbType="Decimal(18,3)")]
		public System.Nullable<decimal> PriceQuantity
		{
			get
			{
				return this._PriceQuantity;
			}
			set
			{
				if ((this._PriceQuantity != value))
				{
					this.SendPropertyChanging();
					this._PriceQuantity = value;
					this.SendPropertyChanged("PriceQuantity");
				}
			}
		}
		
		[Column(Storage="_WHCode", DbType="NVarChar(50)")]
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
		/// NChar(10) is fixed length, so SQL Server pads shorter values with trailing spaces. For
		/// example, "AB" written here comes back as "AB" followed by eight spaces after a reload,
		/// and exact comparisons against the unpadded text then fail.
		/// </summary>
		[Column(Storage="_Status", DbType="NChar(10)")]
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
		
		[Column(Storage="_CreatePerson", DbType="NVarChar(50) NOT NULL", CanBeNull=false)]
		public string CreatePerson
		{
			get
			{
				return this._CreatePerson;
			}
			set
			{
				if ((this._CreatePerson != value))
				{
					this.SendPropertyChanging();
					this._CreatePerson = value;
					this.SendPropertyChanged("CreatePerson");
				}
			}
		}
		
		[Column(Storage="_Quantity", DbType="Decimal(18,3) NOT NULL")]
		public decimal Quantity
		{
			get
			{
				return this._Quantity;
			}
			set
			{
				if ((this._Quantity != value))
				{
					this.SendPropertyChanging();
					this._Quantity = value;
					this.SendPropertyChanged("Quantity");
				}
			}
		}
		
		[Column(Storage="_INQty", DbType="Decimal(18,3)")]
		public System.Nullable<decimal> INQty
		{
			get
			{
				return this._INQty;
			}
			set
			{
				if ((this._INQty != value))
				{
					this.SendPropertyChanging();
					this._INQty = value;
					this.SendPropertyChanged("INQty");
				}
			}
		}
		
		/// <summary>
		/// ISUrgent is a NOT NULL NVarChar(10), like WorkPoint, so values longer than ten
		/// characters do not fit the column. The setter checks neither length nor null.
		/// </summary>
		[Column(Storage="_ISUrgent", DbType="NVarChar(10) NOT NULL", CanBeNull=false)]
		public string ISUrgent
		{
			get
			{
				return this._ISUrgent;
			}
			set
			{
				if ((this._ISUrgent != value))
				{
					this.SendPropertyChanging();
					this._ISUrgent = value;
					this.SendPropertyChanged("ISUrgent");
				}
			}
		}
		
		[Column(Storage="_ServerModel", DbType="NVarChar(50) NOT NULL", CanBeNull=false)]
		public string ServerModel
		{
			get
			{
				return this._ServerModel;
			}
			set
			{
				if ((this._ServerModel != value))
				{
					this.SendPropertyChanging();
					this._ServerModel = value;
					this.SendPropertyChanged("ServerModel");
				}
			}
		}
		
		[Column(Storage="_ReleaseState", DbType="NVarChar(50)")]
		public string ReleaseState
		{
			get
			{
				return this._ReleaseState;
			}
			set
			{
				if ((this._ReleaseState != value))
				{
					this.SendPropertyChanging();
					this._ReleaseState = value;
					this.SendPropertyChanged("ReleaseState");
				}
			}
		}
		
		[Column(Storage="_PreArriveDate", DbType="DateTime")]
		public System.Nullable<System.DateTime> PreArriveDate
		{
			get
			{
				return this._PreArriveDate;
			}
			set
			{
				if ((this._PreArriveDate != value))
				{
					this.SendPropertyChanging();
					this._PreArriveDate = value;
					this.SendPropertyChanged("PreArriveDate");
				}
			}
		}
		
		[Column(Storage="_ArriveDate", DbType="DateTime")]
		public System.Nullable<System.DateTime> ArriveDate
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
		
		[Column(Storage="_Free1", DbType="NVarChar(50)")]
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
					this.SendPropertyChanging();
					this._Free1 = value;
					this.SendPropertyChanged("Free1");
				}
			}
		}
		
		/// <summary>
		/// Free2 and VersionStatus are the only integer columns; both are nullable.
		/// </summary>
		[Column(Storage="_Free2", DbType="Int")]
		public System.Nullable<int> Free2
		{
			get
			{
				return this._Free2;
			}
			set
			{
				if ((this._Free2 != value))
				{
					this.SendPropertyChanging();
					this._Free2 = value;
					this.SendPropertyChanged("Free2");
				}
			}
		}
		
		/// <summary>
		/// Free3 and Free4 keep two decimal places, one fewer than Price, PriceQuantity, Quantity
		/// and INQty, so the same number may round differently here.
		/// </summary>
		[Column(Storage="_Free3", DbType="Decimal(18,2)")]
		public System.Nullable<decimal> Free3
		{
			get
			{
				return this._Free3;
			}
			set
			{
				if ((this._Free3 != value))
				{
					this.SendPropertyChanging();
					this._Free3 = value;
					this.SendPropertyChanged("Free3");
				}
			}
		}
		
		[Column(Storage="_Free4", DbType="Decimal(18,2)")]
		public System.Nullable<decimal> Free4
		{
			get
			{
				return this._Free4;
			}
			set
			{
				if ((this._Free4 != value))
				{
					this.SendPropertyChanging();
					this._Free4 = value;
					this.SendPropertyChanged("Free4");
				}
			}
		}
		
		[Column(Storage="_Free5", DbType="NVarChar(50)")]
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
					this.SendPropertyChanging();
					this._Free5 = value;
					this.SendPropertyChanged("Free5");
				}
			}
		}
		
		[Column(Storage="_WorkPoint", DbType="NVarChar(10) NOT NULL", CanBeNull=false)]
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
		
		[Column(Storage="_ReleaseDate", DbType="DateTime")]
		public System.Nullable<System.DateTime> ReleaseDate
		{
			get
			{
				return this._ReleaseDate;
			}
			set
			{
				if ((this._ReleaseDate != value))
				{
					this.SendPropertyChanging();
					this._ReleaseDate = value;
					this.SendPropertyChanged("ReleaseDate");
				}
			}
		}
		
		[Column(Storage="_VersionStatus", DbType="Int")]
		public System.Nullable<int> VersionStatus
		{
			get
			{
				return this._VersionStatus;
			}
			set
			{
				if ((this._VersionStatus != value))
				{
					this.SendPropertyChanging();
					this._VersionStatus = value;
					this.SendPropertyChanged("VersionStatus");
				}
			}
		}
		
		[Column(Storage="_SOCode", DbType="NVarChar(50)")]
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
		
		[Column(Storage="_SORow", DbType="NVarChar(50)")]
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
		
		[Column(Storage="_PayCode", DbType="NVarChar(100)")]
		public string PayCode
		{
			get
			{
				return this._PayCode;
			}
			set
			{
				if ((this._PayCode != value))
				{
					this.SendPropertyChanging();
					this._PayCode = value;
					this.SendPropertyChanged("PayCode");
				}
			}
		}
		
		[Column(Storage="_MUSER", DbType="NVarChar(50)")]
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
		
		[Column(Storage="_MUSERName", DbType="NVarChar(50)")]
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
		
		[Column(Storage="_MTIME", DbType="DateTime")]
		public System.Nullable<System.DateTime> MTIME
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
		
		/// <summary>
		/// Raised by every setter just before a real change; a DataContext attaches here to learn
		/// that this entity is about to be modified.
		/// </summary>
		public event PropertyChangingEventHandler PropertyChanging;
		
		/// <summary>
		/// Raised after the field is updated, carrying the property's name, which binding code can
		/// use to refresh that one value.
		/// </summary>
		public event PropertyChangedEventHandler PropertyChanged;
		
		/// <summary>
		/// Virtual so a derived entity can extend or replace the notification. With no subscribers
		/// nothing is raised, and the setter still assigns.
		/// </summary>
		protected virtual void SendPropertyChanging()
		{
			if ((this.PropertyChanging != null))
			{
				this.PropertyChanging(this, emptyChangingEventArgs);
			}
		}
		
		/// <summary>
		/// Builds fresh args on each call, carrying the name passed by the setter. That name must
		/// match the property name exactly, or listeners keyed on names will miss the update.
		/// </summary>
		protected virtual void SendPropertyChanged(String propertyName)
		{
			if ((this.PropertyChanged != null))
			{
				// Handlers run synchronously inside the setter, after the new value is stored, so
				// they see the updated property. An exception from a handler propagates out of the
				// setter after the assignment has already happened.
				this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}
	}
}
