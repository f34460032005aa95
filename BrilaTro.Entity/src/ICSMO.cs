/*
 * Maps one row of the dbo.ICSMO table to an object for LINQ to SQL, with one private field and one
 * public property per column. Each property's setter compares the incoming value with the stored
 * one and acts only when they differ. In that case it raises PropertyChanging, writes the field,
 * then raises PropertyChanged with the property's name. LINQ to SQL fills the fields directly
 * through each column's Storage name, so loading a row raises no events, while edits made through
 * the properties are announced to the change tracker and to any bound listener. The static
 * event-args instance is the only state shared between objects.
 */
namespace BrilaTro.Entity
{
	using System.Data.Linq;
	using System.Data.Linq.Mapping;
	using System.Data;
	using System.Linq.Expressions;
	using System.ComponentModel;
	using System;

	/// <summary>
	/// Tells LINQ to SQL which table rows of this class come from and go to. Only members carrying
	/// a ColumnAttribute take part in queries, inserts and updates, and every public property below
	/// carries one.
	/// </summary>
	[global::System.Data.Linq.Mapping.TableAttribute(Name="dbo.ICSMO")]
	public class ICSMO : INotifyPropertyChanging, INotifyPropertyChanged
	{
		
		/// <summary>
		/// One instance serves every PropertyChanging notification from every ICSMO object, so no
		/// allocation happens per set. Its property name is empty, which means a PropertyChanging
		/// listener cannot learn which column is about to change; only PropertyChanged carries the
		/// name.
		/// </summary>
		private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);
		
		/// <summary>
		/// The constructor assigns nothing, so each field starts at its type's default. Strings are
		/// null, even for NOT NULL columns such as ID, MOCODE and MOTYPE, and must be set before an
		/// insert is submitted.
		/// </summary>
		private string _ID;
		
		private string _MOCODE;
		
		private string _MOMEMO;
		
		private string _MOTYPE;
		
		private string _MODESC;
		
		private string _MOBIOSVER;
		
		private string _MOPCBAVER;
		
		/// <summary>
		/// Quantities start at zero and stay so until set. Nothing in this class relates the plan,
		/// input, scrap and actual amounts to one another, so any consistency between them is the
		/// caller's concern.
		/// </summary>
		private decimal _MOPLANQTY;
		
		private decimal _MOINPUTQTY;
		
		private decimal _MOSCRAPQTY;
		
		private decimal _MOACTQTY;
		
		/// <summary>
		/// Non-nullable DateTime fields start at DateTime.MinValue. That value lies below the range
		/// of the SQL Server datetime type, so an insert fails unless each of these columns is
		/// given a real date first.
		/// </summary>
		private System.DateTime _MOPLANSTARTDATE;
		
		private System.DateTime _MOPLANENDDATE;
		
		private System.DateTime _MOACTSTARTDATE;
		
		private System.DateTime _MOACTENDDATE;
		
		private string _FACTORY;
		
		private string _CUSCODE;
		
		private string _CUSNAME;
		
		private string _CUSORDERNO;
		
		private string _CUSITEMCODE;
		
		private string _ORDERNO;
		
		private int _ORDERSEQ;
		
		private string _MOUSER;
		
		private System.DateTime _MODOWNDATE;
		
		private string _MOSTATUS;
		
		private string _MOVER;
		
		private string _ISCONINPUT;
		
		private string _ISBOMPASS;
		
		private decimal _IDMERGERULE;
		
		private string _WorkPoint;
		
		private string _MUSER;
		
		private string _MUSERName;
		
		private System.DateTime _MTIME;
		
		private string _EATTRIBUTE1;
		
		private string _ITEMCODE;
		
		/// <summary>
		/// Nullable fields map the optional date, decimal and int columns. They start as null,
		/// which LINQ to SQL writes as a database NULL.
		/// </summary>
		private System.Nullable<System.DateTime> _MORELEASETIME;
		
		private string _MOPENDINGCAUSE;
		
		private System.Nullable<System.DateTime> _MOIMPORTTIME;
		
		private System.Nullable<decimal> _OFFMOQTY;
		
		private System.Nullable<int> _ISCOMPARESOFT;
		
		private string _RMABILLCODE;
		
		private string _MOSEQ;
		
		private string _REMOCODE;
		
		private string _REMOITEMCODE;
		
		private string _REMOITEMDESC;
		
		private string _REMOLOTNO;
		
		private string _REMOENABLED;
		
		private string _MOBOM;
		
		private string _MOOP;
		
		private string _ITEMDESC;
		
		private System.Nullable<System.DateTime> _MOPLANENDTIME;
		
		private string _MOPLANLINE;
		
		private string _BackflushStorage;
		
		private string _WarningStopLine;
		
		private string _MORemark;
		
		private string _EATTRIBUTE2;
		
		private string _EATTRIBUTE3;
		
		private string _EATTRIBUTE4;
		
		/// <summary>
		/// Creates an empty, detached object. Rows loaded by a query are built through this
		/// constructor and then filled field by field, bypassing the setters.
		/// </summary>
		public ICSMO()
		{
		}
		
		/// <summary>
		/// IsPrimaryKey makes ID the identity LINQ to SQL uses to recognise the same row across
		/// queries and to build the WHERE clause of updates and deletes. Changing ID on an object
		/// already tracked by a DataContext is rejected when changes are submitted, so a new key
		/// means a new object.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_ID", DbType="VarChar(40) NOT NULL", CanBeNull=false, IsPrimaryKey=true)]
		public string ID
		{
			get
			{
				return this._ID;
			}
			set
			{
				// String != compares contents ordinally, so "A" and "a" count as different and
				// raise events, while assigning an equal string or null over null raises nothing
				// and leaves the tracker untouched.
				if ((this._ID != value))
				{
					// The changing notification must come before the field is written. LINQ to SQL
					// snapshots the object's original values on the first PropertyChanging it
					// receives, and writing first would make the new value look like the original,
					// so the edit would never reach the database.
					this.SendPropertyChanging();
					this._ID = value;
					// The name passed here must match the property name exactly. Binding code that
					// filters PropertyChanged by name would otherwise miss the update, and a
					// rename of the property needs the same change to this literal.
					this.SendPropertyChanged("ID");
				}
			}
		}
		
		/// <summary>
		/// CanBeNull=false tells LINQ to SQL the column rejects NULL. The setter itself still
		/// accepts null, so a null MOCODE is only caught when the row is written.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_MOCODE", DbType="VarChar(40) NOT NULL", CanBeNull=false)]
		public string MOCODE
		{
			get
			{
				return this._MOCODE;
			}
			set
			{
				if ((this._MOCODE != value))
				{
					this.SendPropertyChanging();
					this._MOCODE = value;
					this.SendPropertyChanged("MOCODE");
				}
			}
		}
		
		/// <summary>
		/// No length check happens in the setter. A memo longer than 100 characters is accepted
		/// here, and the VarChar(100) limit is enforced only by the database.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_MOMEMO", DbType="VarChar(100)")]
		public string MOMEMO
		{
			get
			{
				return this._MOMEMO;
			}
			set
			{
				if ((this._MOMEMO != value))
				{
					this.SendPropertyChanging();
					this._MOMEMO = value;
					this.SendPropertyChanged("MOMEMO");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_MOTYPE", DbType="VarChar(40) NOT NULL", CanBeNull=false)]
		public string MOTYPE
		{
			get
			{
				return this._MOTYPE;
			}
			set
			{
				if ((this._MOTYPE != value))
				{
					this.SendPropertyChanging();
					this._MOTYPE = value;
					this.SendPropertyChanged("MOTYPE");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_MODESC", DbType="VarChar(100)")]
		public string MODESC
		{
			get
			{
				return this._MODESC;
			}
			set
			{
				if ((this._MODESC != value))
				{
					this.SendPropertyChanging();
					this._MODESC = value;
					this.SendPropertyChanged("MODESC");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_MOBIOSVER", DbType="VarChar(40)")]
		public string MOBIOSVER
		{
			get
			{
				return this._MOBIOSVER;
			}
			set
			{
				if ((this._MOBIOSVER != value))
				{
					this.SendPropertyChanging();
					this._MOBIOSVER = value;
					this.SendPropertyChanged("MOBIOSVER");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_MOPCBAVER", DbType="VarChar(40)")]
		public string MOPCBAVER
		{
			get
			{
				return this._MOPCBAVER;
			}
			set
			{
				if ((this._MOPCBAVER != value))
				{
					this.SendPropertyChanging();
					this._MOPCBAVER = value;
					this.SendPropertyChanged("MOPCBAVER");
				}
			}
		}
		
		/// <summary>
		/// Decimal(18,2) keeps two decimal places, so a plan quantity of 1.005 set here is not held
		/// exactly by the column, and the object keeps the unrounded value until it is reloaded.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_MOPLANQTY", DbType="Decimal(18,2) NOT NULL")]
		public decimal MOPLANQTY
		{
			get
			{
				return this._MOPLANQTY;
			}
			set
			{
				// Decimal equality ignores scale, so changing 10.0m to 10.00m is treated as no
				// change: no event fires and the field keeps 10.0m. Going from 10 to 12 raises
				// PropertyChanging, stores 12, then raises PropertyChanged with "MOPLANQTY".
				if ((this._MOPLANQTY != value))
				{
					this.SendPropertyChanging();
					this._MOPLANQTY = value;
					this.SendPropertyChanged("MOPLANQTY");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_MOINPUTQTY", DbType="Decimal(18,2) NOT NULL")]
		public decimal MOINPUTQTY
		{
			get
			{
				return this._MOINPUTQTY;
			}
			set
			{
				if ((this._MOINPUTQTY != value))
				{
					this.SendPropertyChanging();
					this._MOINPUTQTY = value;
					this.SendPropertyChanged("MOINPUTQTY");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_MOSCRAPQTY", DbType="Decimal(18,2) NOT NULL")]
		public decimal MOSCRAPQTY
		{
			get
			{
				return this._MOSCRAPQTY;
			}
			set
			{
				if ((this._MOSCRAPQTY != value))
				{
					this.SendPropertyChanging();
					this._MOSCRAPQTY = value;
					this.SendPropertyChanged("MOSCRAPQTY");
				}
			}
		}
		
		/// <summary>
		/// The actual quantity is stored as given; no setter adds input minus scrap or otherwise
		/// derives it from the other quantities.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_MOACTQTY", DbType="Decimal(18,2) NOT NULL")]
		public decimal MOACTQTY
		{
			get
			{
				return this._MOACTQTY;
			}
			set
			{
				if ((this._MOACTQTY != value))
				{
					this.SendPropertyChanging();
					this._MOACTQTY = value;
					this.SendPropertyChanged("MOACTQTY");
				}
			}
		}
		
		/// <summary>
		/// Plan and actual start and end dates are all required. Nothing checks that an end date
		/// falls after its start date.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_MOPLANSTARTDATE", DbType="DateTime NOT NULL")]
		public System.DateTime MOPLANSTARTDATE
		{
			get
			{
				return this._MOPLANSTARTDATE;
			}
			set
			{
				// DateTime equality compares ticks only and ignores Kind, so replacing a local
				// time with a UTC value of the same ticks is treated as no change and fires no
				// event.
				if ((this._MOPLANSTARTDATE != value))
				{
					this.SendPropertyChanging();
					this._MOPLANSTARTDATE = value;
					this.SendPropertyChanged("MOPLANSTARTDATE");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_MOPLANENDDATE", DbType="DateTime NOT NULL")]
		public System.DateTime MOPLANENDDATE
		{
			get
			{
				return this._MOPLANENDDATE;
			}
			set
			{
				if ((this._MOPLANENDDATE != value))
				{
					this.SendPropertyChanging();
					this._MOPLANENDDATE = value;
					this.SendPropertyChanged("MOPLANENDDATE");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_MOACTSTARTDATE", DbType="DateTime NOT NULL")]
		public System.DateTime MOACTSTARTDATE
		{
			get
			{
				return this._MOACTSTARTDATE;
			}
			set
			{
				if ((this._MOACTSTARTDATE != value))
				{
					this.SendPropertyChanging();
					this._MOACTSTARTDATE = value;
					this.SendPropertyChanged("MOACTSTARTDATE");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_MOACTENDDATE", DbType="DateTime NOT NULL")]
		public System.DateTime MOACTENDDATE
		{
			get
			{
				return this._MOACTENDDATE;
			}
			set
			{
				if ((this._MOACTENDDATE != value))
				{
					this.SendPropertyChanging();
					this._MOACTENDDATE = value;
					this.SendPropertyChanged("MOACTENDDATE");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_FACTORY", DbType="VarChar(40)")]
		public string FACTORY
		{
			get
			{
				return this._FACTORY;
			}
			set
			{
				if ((this._FACTORY != value))
				{
					this.SendPropertyChanging();
					this._FACTORY = value;
					this.SendPropertyChanged("FACTORY");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_CUSCODE", DbType="VarChar(40)")]
		public string CUSCODE
		{
			get
			{
				return this._CUSCODE;
			}
			set
			{
				if ((this._CUSCODE != value))
				{
					this.SendPropertyChanging();
					this._CUSCODE = value;
					this.SendPropertyChanged("CUSCODE");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_CUSNAME", DbType="VarChar(100)")]
		public string CUSNAME
		{
			get
			{
				return this._CUSNAME;
			}
			set
			{
				if ((this._CUSNAME != value))
				{
					this.SendPropertyChanging();
					this._CUSNAME = value;
					this.SendPropertyChanged("CUSNAME");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_CUSORDERNO", DbType="VarChar(40)")]
		public string CUSORDERNO
		{
			get
			{
				return this._CUSORDERNO;
			}
			set
			{
				if ((this._CUSORDERNO != value))
				{
					this.SendPropertyChanging();
					this._CUSORDERNO = value;
					this.SendPropertyChanged("CUSORDERNO");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_CUSITEMCODE", DbType="VarChar(40)")]
		public string CUSITEMCODE
		{
			get
			{
				return this._CUSITEMCODE;
			}
			set
			{
				if ((this._CUSITEMCODE != value))
				{
					this.SendPropertyChanging();
					this._CUSITEMCODE = value;
					this.SendPropertyChanged("CUSITEMCODE");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_ORDERNO", DbType="VarChar(40)")]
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
		/// Int NOT NULL maps to a plain int, so a new object carries sequence 0 unless set. A zero
		/// value is written as an ordinary value, not as a missing one.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_ORDERSEQ", DbType="Int NOT NULL")]
		public int ORDERSEQ
		{
			get
			{
				return this._ORDERSEQ;
			}
			set
			{
				if ((this._ORDERSEQ != value))
				{
					this.SendPropertyChanging();
					this._ORDERSEQ = value;
					this.SendPropertyChanged("ORDERSEQ");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_MOUSER", DbType="VarChar(40)")]
		public string MOUSER
		{
			get
			{
				return this._MOUSER;
			}
			set
			{
				if ((this._MOUSER != value))
				{
					this.SendPropertyChanging();
					this._MOUSER = value;
					this.SendPropertyChanged("MOUSER");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_MODOWNDATE", DbType="DateTime NOT NULL")]
		public System.DateTime MODOWNDATE
		{
			get
			{
				return this._MODOWNDATE;
			}
			set
			{
				if ((this._MODOWNDATE != value))
				{
					this.SendPropertyChanging();
					this._MODOWNDATE = value;
					this.SendPropertyChanged("MODOWNDATE");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_MOSTATUS", DbType="VarChar(40) NOT NULL", CanBeNull=false)]
		public string MOSTATUS
		{
			get
			{
				return this._MOSTATUS;
			}
			set
			{
				if ((this._MOSTATUS != value))
				{
					this.SendPropertyChanging();
					this._MOSTATUS = value;
					this.SendPropertyChanged("MOSTATUS");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_MOVER", DbType="VarChar(40) NOT NULL", CanBeNull=false)]
		public string MOVER
		{
			get
			{
				return this._MOVER;
			}
			set
			{
				if ((this._MOVER != value))
				{
					this.SendPropertyChanging();
					this._MOVER = value;
					this.SendPropertyChanged("MOVER");
				}
			}
		}
		
		/// <summary>
		/// Flag-like columns such as ISCONINPUT and ISBOMPASS are plain required strings. The class
		/// neither parses nor restricts their values, so any text up to forty characters is
		/// accepted here.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_ISCONINPUT", DbType="VarChar(40) NOT NULL", CanBeNull=false)]
		public string ISCONINPUT
		{
			get
			{
				return this._ISCONINPUT;
			}
			set
			{
				if ((this._ISCONINPUT != value))
				{
					this.SendPropertyChanging();
					this._ISCONINPUT = value;
					this.SendPropertyChanged("ISCONINPUT");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_ISBOMPASS", DbType="VarChar(40) NOT NULL", CanBeNull=false)]
		public string ISBOMPASS
		{
			get
			{
				return this._ISBOMPASS;
			}
			set
			{
				if ((this._ISBOMPASS != value))
				{
					this.SendPropertyChanging();
					this._ISBOMPASS = value;
					this.SendPropertyChanged("ISBOMPASS");
				}
			}
		}
		
		/// <summary>
		/// Value-type columns need no CanBeNull flag, because decimal cannot hold null. This
		/// decimal starts at zero on a new object.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_IDMERGERULE", DbType="Decimal(18,2) NOT NULL")]
		public decimal IDMERGERULE
		{
			get
			{
				return this._IDMERGERULE;
			}
			set
			{
				if ((this._IDMERGERULE != value))
				{
					this.SendPropertyChanging();
					this._IDMERGERULE = value;
					this.SendPropertyChanged("IDMERGERULE");
				}
			}
		}
		
		/// <summary>
		/// WorkPoint and MUSER are NVarChar, while most text columns here are VarChar. VarChar
		/// columns can only hold characters the database's code page supports, so text with other
		/// characters keeps them only in the NVarChar columns.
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
					this.SendPropertyChanging();
					this._WorkPoint = value;
					this.SendPropertyChanged("WorkPoint");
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
					this.SendPropertyChanging();
					this._MUSER = value;
					this.SendPropertyChanged("MUSER");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_MUSERName", DbType="VarChar(40) NOT NULL", CanBeNull=false)]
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
		/// MTIME is not stamped automatically. Changing other properties leaves it as it was, so
		/// whoever saves an edit must set it if it should reflect the change.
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
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_EATTRIBUTE1", DbType="VarChar(40)")]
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
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_ITEMCODE", DbType="VarChar(40) NOT NULL", CanBeNull=false)]
		public string ITEMCODE
		{
			get
			{
				return this._ITEMCODE;
			}
			set
			{
				if ((this._ITEMCODE != value))
				{
					this.SendPropertyChanging();
					this._ITEMCODE = value;
					this.SendPropertyChanged("ITEMCODE");
				}
			}
		}
		
		/// <summary>
		/// For a Nullable&lt;DateTime&gt; the != operator is lifted. Null against a value counts as
		/// a change in either direction, null against null does not, and two values are compared by
		/// ticks.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_MORELEASETIME", DbType="DateTime")]
		public System.Nullable<System.DateTime> MORELEASETIME
		{
			get
			{
				return this._MORELEASETIME;
			}
			set
			{
				// Clearing a release time that held a value, by assigning null, raises both events
				// and later writes NULL to the column.
				if ((this._MORELEASETIME != value))
				{
					this.SendPropertyChanging();
					this._MORELEASETIME = value;
					this.SendPropertyChanged("MORELEASETIME");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_MOPENDINGCAUSE", DbType="NVarChar(100)")]
		public string MOPENDINGCAUSE
		{
			get
			{
				return this._MOPENDINGCAUSE;
			}
			set
			{
				if ((this._MOPENDINGCAUSE != value))
				{
					this.SendPropertyChanging();
					this._MOPENDINGCAUSE = value;
					this.SendPropertyChanged("MOPENDINGCAUSE");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_MOIMPORTTIME", DbType="DateTime")]
		public System.Nullable<System.DateTime> MOIMPORTTIME
		{
			get
			{
				return this._MOIMPORTTIME;
			}
			set
			{
				if ((this._MOIMPORTTIME != value))
				{
					this.SendPropertyChanging();
					this._MOIMPORTTIME = value;
					this.SendPropertyChanged("MOIMPORTTIME");
				}
			}
		}
		
		/// <summary>
		/// OFFMOQTY is optional, unlike the four required quantities. Null and 0 differ here, so
		/// assigning 0 over null raises both events.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_OFFMOQTY", DbType="Decimal(18,2)")]
		public System.Nullable<decimal> OFFMOQTY
		{
			get
			{
				return this._OFFMOQTY;
			}
			set
			{
				if ((this._OFFMOQTY != value))
				{
					this.SendPropertyChanging();
					this._OFFMOQTY = value;
					this.SendPropertyChanged("OFFMOQTY");
				}
			}
		}
		
		/// <summary>
		/// An optional int column. Null means no value, and assigning 0 over null counts as a
		/// change.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_ISCOMPARESOFT", DbType="Int")]
		public System.Nullable<int> ISCOMPARESOFT
		{
			get
			{
				return this._ISCOMPARESOFT;
			}
			set
			{
				if ((this._ISCOMPARESOFT != value))
				{
					this.SendPropertyChanging();
					this._ISCOMPARESOFT = value;
					this.SendPropertyChanged("ISCOMPARESOFT");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_RMABILLCODE", DbType="VarChar(40)")]
		public string RMABILLCODE
		{
			get
			{
				return this._RMABILLCODE;
			}
			set
			{
				if ((this._RMABILLCODE != value))
				{
					this.SendPropertyChanging();
					this._RMABILLCODE = value;
					this.SendPropertyChanged("RMABILLCODE");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_MOSEQ", DbType="VarChar(40)")]
		public string MOSEQ
		{
			get
			{
				return this._MOSEQ;
			}
			set
			{
				if ((this._MOSEQ != value))
				{
					this.SendPropertyChanging();
					this._MOSEQ = value;
					this.SendPropertyChanged("MOSEQ");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_REMOCODE", DbType="VarChar(40)")]
		public string REMOCODE
		{
			get
			{
				return this._REMOCODE;
			}
			set
			{
				if ((this._REMOCODE != value))
				{
					this.SendPropertyChanging();
					this._REMOCODE = value;
					this.SendPropertyChanged("REMOCODE");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_REMOITEMCODE", DbType="VarChar(40)")]
		public string REMOITEMCODE
		{
			get
			{
				return this._REMOITEMCODE;
			}
			set
			{
				if ((this._REMOITEMCODE != value))
				{
					this.SendPropertyChanging();
					this._REMOITEMCODE = value;
					this.SendPropertyChanged("REMOITEMCODE");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_REMOITEMDESC", DbType="VarChar(200)")]
		public string REMOITEMDESC
		{
			get
			{
				return this._REMOITEMDESC;
			}
			set
			{
				if ((this._REMOITEMDESC != value))
				{
					this.SendPropertyChanging();
					this._REMOITEMDESC = value;
					this.SendPropertyChanged("REMOITEMDESC");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_REMOLOTNO", DbType="VarChar(40)")]
		public string REMOLOTNO
		{
			get
			{
				return this._REMOLOTNO;
			}
			set
			{
				if ((this._REMOLOTNO != value))
				{
					this.SendPropertyChanging();
					this._REMOLOTNO = value;
					this.SendPropertyChanged("REMOLOTNO");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_REMOENABLED", DbType="VarChar(40)")]
		public string REMOENABLED
		{
			get
			{
				return this._REMOENABLED;
			}
			set
			{
				if ((this._REMOENABLED != value))
				{
					this.SendPropertyChanging();
					this._REMOENABLED = value;
					this.SendPropertyChanged("REMOENABLED");
				}
			}
		}
		
		/// <summary>
		/// MOBOM is required, unlike most later text columns. A new object must have it set before
		/// an insert, because the field starts as null.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_MOBOM", DbType="VarChar(40) NOT NULL", CanBeNull=false)]
		public string MOBOM
		{
			get
			{
				return this._MOBOM;
			}
			set
			{
				if ((this._MOBOM != value))
				{
					this.SendPropertyChanging();
					this._MOBOM = value;
					this.SendPropertyChanged("MOBOM");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_MOOP", DbType="VarChar(40)")]
		public string MOOP
		{
			get
			{
				return this._MOOP;
			}
			set
			{
				if ((this._MOOP != value))
				{
					this.SendPropertyChanging();
					this._MOOP = value;
					this.SendPropertyChanged("MOOP");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_ITEMDESC", DbType="VarChar(200)")]
		public string ITEMDESC
		{
			get
			{
				return this._ITEMDESC;
			}
			set
			{
				if ((this._ITEMDESC != value))
				{
					this.SendPropertyChanging();
					this._ITEMDESC = value;
					this.SendPropertyChanged("ITEMDESC");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_MOPLANENDTIME", DbType="DateTime")]
		public System.Nullable<System.DateTime> MOPLANENDTIME
		{
			get
			{
				return this._MOPLANENDTIME;
			}
			set
			{
				if ((this._MOPLANENDTIME != value))
				{
					this.SendPropertyChanging();
					this._MOPLANENDTIME = value;
					this.SendPropertyChanged("MOPLANENDTIME");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_MOPLANLINE", DbType="VarChar(40)")]
		public string MOPLANLINE
		{
			get
			{
				return this._MOPLANLINE;
			}
			set
			{
				if ((this._MOPLANLINE != value))
				{
					this.SendPropertyChanging();
					this._MOPLANLINE = value;
					this.SendPropertyChanged("MOPLANLINE");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_BackflushStorage", DbType="VarChar(200)")]
		public string BackflushStorage
		{
			get
			{
				return this._BackflushStorage;
			}
			set
			{
				if ((this._BackflushStorage != value))
				{
					this.SendPropertyChanging();
					this._BackflushStorage = value;
					this.SendPropertyChanged("BackflushStorage");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_WarningStopLine", DbType="VarChar(200)")]
		public string WarningStopLine
		{
			get
			{
				return this._WarningStopLine;
			}
			set
			{
				if ((this._WarningStopLine != value))
				{
					this.SendPropertyChanging();
					this._WarningStopLine = value;
					this.SendPropertyChanged("WarningStopLine");
				}
			}
		}
		
		/// <summary>
		/// MORemark is required and allows up to 500 characters, the widest text column in the
		/// class. An empty string satisfies NOT NULL, while null does not.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_MORemark", DbType="VarChar(500) NOT NULL", CanBeNull=false)]
		public string MORemark
		{
			get
			{
				return this._MORemark;
			}
			set
			{
				if ((this._MORemark != value))
				{
					this.SendPropertyChanging();
					this._MORemark = value;
					this.SendPropertyChanged("MORemark");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_EATTRIBUTE2", DbType="VarChar(200)")]
		public string EATTRIBUTE2
		{
			get
			{
				return this._EATTRIBUTE2;
			}
			set
			{
				if ((this._EATTRIBUTE2 != value))
				{
					this.SendPropertyChanging();
					this._EATTRIBUTE2 = value;
					this.SendPropertyChanged("EATTRIBUTE2");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_EATTRIBUTE3", DbType="VarChar(200)")]
		public string EATTRIBUTE3
		{
			get
			{
				return this._EATTRIBUTE3;
			}
			set
			{
				if ((this._EATTRIBUTE3 != value))
				{
					this.SendPropertyChanging();
					this._EATTRIBUTE3 = value;
					this.SendPropertyChanged("EATTRIBUTE3");
				}
			}
		}
		
		/// <summary>
		/// The last mapped column follows the same pattern as all the others: compare, notify
		/// changing, write, notify changed.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_EATTRIBUTE4", DbType="VarChar(200)")]
		public string EATTRIBUTE4
		{
			get
			{
				return this._EATTRIBUTE4;
			}
			set
			{
				if ((this._EATTRIBUTE4 != value))
				{
					this.SendPropertyChanging();
					this._EATTRIBUTE4 = value;
					this.SendPropertyChanged("EATTRIBUTE4");
				}
			}
		}
		
		/// <summary>
		/// Raised just before any mapped property receives a different value. A LINQ to SQL
		/// DataContext subscribes to it to start tracking the object.
		/// </summary>
		public event PropertyChangingEventHandler PropertyChanging;
		
		/// <summary>
		/// Raised after a mapped property has taken a different value, carrying that property's
		/// name. Data binding and other listeners use it to refresh.
		/// </summary>
		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Virtual so a derived class can add behaviour before every change. An override that skips
		/// raising the event would stop LINQ to SQL from noticing edits.
		/// </summary>
		protected virtual void SendPropertyChanging()
		{
			if ((this.PropertyChanging != null))
			{
				// Passes the shared empty-name arguments rather than a fresh object per call.
				this.PropertyChanging(this, emptyChangingEventArgs);
			}
		}
		
		/// <summary>
		/// Called by each setter after the field is written, with that property's name.
		/// </summary>
		protected virtual void SendPropertyChanged(String propertyName)
		{
			if ((this.PropertyChanged != null))
			{
				// A new PropertyChangedEventArgs is created on each call, because each
				// notification carries a different property name.
				this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}
	}
}
