/*
 * Maps the SQL Server tables dbo.LANTAVIATransVouchs and dbo.ICSLOTONWIPCheck to LINQ to SQL
 * entity classes through Table and Column attributes, with one private field and one property per
 * column. Every setter follows the same order: it compares the new value with the field, calls a
 * Changing hook, raises PropertyChanging, writes the field, raises PropertyChanged and calls a
 * Changed hook, and it does nothing when the value is unchanged. A DataContext uses the
 * PropertyChanging event to copy an entity's original values just before its first change, and it
 * uses those originals to build the update. Both classes are partial, so other parts of each class
 * can implement the hooks.
 */
using System.Data.Linq.Mapping;
using System.Data.Linq;
using System.Linq.Expressions;
using System.ComponentModel;
using System;
namespace BrilaTro.Entity
{
	[Table(Name="dbo.LANTAVIATransVouchs")]
	public partial class LANTAVIATransVouchs : INotifyPropertyChanging, INotifyPropertyChanged
	{
		/// <summary>
		/// Built once and shared by every setter's PropertyChanging call, so raising that event
		/// does not allocate new event args on each change.
		/// </summary>
		private static System.ComponentModel.PropertyChangingEventArgs emptyChangingEventArgs = new System.ComponentModel.PropertyChangingEventArgs(String.Empty);
		/// <summary>
		/// Nothing in this class assigns _ID, so a new entity holds null until the caller sets it,
		/// and a null key cannot be stored in the NOT NULL primary key column.
		/// </summary>
		private string _ID;
		private string _TransferNO;
		/// <summary>
		/// A plain int rather than a nullable one, so an unset transfer line is 0 rather than null,
		/// and 0 is what gets written.
		/// </summary>
		private int _TransferLine;
		private string _ORDERNO;
		/// <summary>
		/// Nullable to match the nullable Int column, so an order line can be absent, unlike
		/// TransferLine.
		/// </summary>
		private System.Nullable<int> _ORDERLINE;
		private string _FROMStorageCode;
		private string _FROMStackCode;
		private string _TOStorageCode;
		private string _TOStackCode;
		private string _TransferSTATUS;
		private string _ITEMCODE;
		private System.Nullable<decimal> _PLANQTY;
		private System.Nullable<decimal> _ACTQTY;
		private string _CustomerCode;
		private string _CUSTOMERNAME;
		private string _MEMO;
		private string _cTVBatch;
		private System.Nullable<System.DateTime> _TransferTIME;
		private string _TransferUSER;
		private string _WorkPoint;
		private string _MUSER;
		private string _MUSERName;
		/// <summary>
		/// A non-nullable DateTime defaults to DateTime.MinValue, which lies below the SQL datetime
		/// lower bound of 1753, so MTIME has to be set before this row is inserted.
		/// </summary>
		private System.DateTime _MTIME;
		private string _EATTRIBUTE1;
		private string _EATTRIBUTE2;
		private string _EATTRIBUTE3;
		private string _EATTRIBUTE4;
		private string _EATTRIBUTE5;
		private System.Nullable<decimal> _iTVNum;
		/// <summary>
		/// The constructor only calls OnCreated, after field initializers have run; every other
		/// field keeps its language default (null strings and nullables, 0 for TransferLine,
		/// DateTime.MinValue for MTIME).
		/// </summary>
		public LANTAVIATransVouchs()
		{
			OnCreated();
		}
		/// <summary>
		/// The primary key forms the DataContext's identity for this row, and LINQ to SQL rejects a
		/// change to an identity member of a tracked entity when changes are submitted. Because
		/// Storage names the field, values loaded from the database are written into _ID directly
		/// and raise no events.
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
				// String != compares by value, ordinally and case-sensitively: setting "A" over
				// "A" raises nothing, while "a" over "A" counts as a change and runs the full
				// sequence.
				if ((this._ID != value))
				{
					// The Changing hook sees the incoming value while the field still holds the
					// old one, and an exception thrown there stops the setter before any event
					// fires or the field is written.
					this.OnIDChanging(value);
					// This must come before the assignment, because a tracking DataContext copies
					// the entity's current values when it handles this event; if the field were
					// written first, the saved original would already hold the new value.
					this.SendPropertyChanging();
					this._ID = value;
					// The string must match the property name exactly, because listeners such as
					// data binding look up the changed property by this name.
					this.SendPropertyChanged("ID");
					this.OnIDChanged();
				}
			}
		}
		/// <summary>
		/// The NOT NULL mapping with CanBeNull=false means the database rejects a null transfer
		/// number on insert or update.
		/// </summary>
		[Column(Storage="_TransferNO", DbType="NVarChar(50) NOT NULL", CanBeNull=false)]
		public string TransferNO
		{
			get
			{
				return this._TransferNO;
			}
			set
			{
				if ((this._TransferNO != value))
				{
					this.OnTransferNOChanging(value);
					this.SendPropertyChanging();
					this._TransferNO = value;
					this.SendPropertyChanged("TransferNO");
					this.OnTransferNOChanged();
				}
			}
		}
		[Column(Storage="_TransferLine", DbType="Int NOT NULL")]
		public int TransferLine
		{
			get
			{
				return this._TransferLine;
			}
			set
			{
				// The int comparison means reassigning the same line number, for example 2 over 2,
				// raises neither event.
				if ((this._TransferLine != value))
				{
					this.OnTransferLineChanging(value);
					this.SendPropertyChanging();
					this._TransferLine = value;
					this.SendPropertyChanged("TransferLine");
					this.OnTransferLineChanged();
				}
			}
		}
		[Column(Storage="_ORDERNO", DbType="NVarChar(50)")]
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
					this.OnORDERNOChanging(value);
					this.SendPropertyChanging();
					this._ORDERNO = value;
					this.SendPropertyChanged("ORDERNO");
					this.OnORDERNOChanged();
				}
			}
		}
		[Column(Storage="_ORDERLINE", DbType="Int")]
		public System.Nullable<int> ORDERLINE
		{
			get
			{
				return this._ORDERLINE;
			}
			set
			{
				// Lifted != on int?: null to 3 counts as a change, while null to null and 3 to 3
				// do not.
				if ((this._ORDERLINE != value))
				{
					this.OnORDERLINEChanging(value);
					this.SendPropertyChanging();
					this._ORDERLINE = value;
					this.SendPropertyChanged("ORDERLINE");
					this.OnORDERLINEChanged();
				}
			}
		}
		[Column(Storage="_FROMStorageCode", DbType="NVarChar(50)")]
		public string FROMStorageCode
		{
			get
			{
				return this._FROMStorageCode;
			}
			set
			{
				if ((this._FROMStorageCode != value))
				{
					this.OnFROMStorageCodeChanging(value);
					this.SendPropertyChanging();
					this._FROMStorageCode = value;
					this.SendPropertyChanged("FROMStorageCode");
					this.OnFROMStorageCodeChanged();
				}
			}
		}
		[Column(Storage="_FROMStackCode", DbType="NVarChar(50)")]
		public string FROMStackCode
		{
			get
			{
				return this._FROMStackCode;
			}
			set
			{
				if ((this._FROMStackCode != value))
				{
					this.OnFROMStackCodeChanging(value);
					this.SendPropertyChanging();
					this._FROMStackCode = value;
					this.SendPropertyChanged("FROMStackCode");
					this.OnFROMStackCodeChanged();
				}
			}
		}
		[Column(Storage="_TOStorageCode", DbType="NVarChar(50)")]
		public string TOStorageCode
		{
			get
			{
				return this._TOStorageCode;
			}
			set
			{
				if ((this._TOStorageCode != value))
				{
					this.OnTOStorageCodeChanging(value);
					this.SendPropertyChanging();
					this._TOStorageCode = value;
					this.SendPropertyChanged("TOStorageCode");
					this.OnTOStorageCodeChanged();
				}
			}
		}
		[Column(Storage="_TOStackCode", DbType="NVarChar(50)")]
		public string TOStackCode
		{
			get
			{
				return this._TOStackCode;
			}
			set
			{
				if ((this._TOStackCode != value))
				{
					this.OnTOStackCodeChanging(value);
					this.SendPropertyChanging();
					this._TOStackCode = value;
					this.SendPropertyChanged("TOStackCode");
					this.OnTOStackCodeChanged();
				}
			}
		}
		/// <summary>
		/// The status is free text in a NOT NULL column, and this class places no limit on which
		/// status strings may be stored.
		/// </summary>
		[Column(Storage="_TransferSTATUS", DbType="NVarChar(50) NOT NULL", CanBeNull=false)]
		public string TransferSTATUS
		{
			get
			{
				return this._TransferSTATUS;
			}
			set
			{
				if ((this._TransferSTATUS != value))
				{
					this.OnTransferSTATUSChanging(value);
					this.SendPropertyChanging();
					this._TransferSTATUS = value;
					this.SendPropertyChanged("TransferSTATUS");
					this.OnTransferSTATUSChanged();
				}
			}
		}
		/// <summary>
		/// A required column, like TransferNO and TransferSTATUS, so null fails on insert.
		/// </summary>
		[Column(Storage="_ITEMCODE", DbType="NVarChar(50) NOT NULL", CanBeNull=false)]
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
					this.OnITEMCODEChanging(value);
					this.SendPropertyChanging();
					this._ITEMCODE = value;
					this.SendPropertyChanged("ITEMCODE");
					this.OnITEMCODEChanged();
				}
			}
		}
		/// <summary>
		/// Decimal(18,3) allows 18 digits with 3 after the point, so the largest value it can store
		/// is 999,999,999,999,999.999.
		/// </summary>
		[Column(Storage="_PLANQTY", DbType="Decimal(18,3)")]
		public System.Nullable<decimal> PLANQTY
		{
			get
			{
				return this._PLANQTY;
			}
			set
			{
				// Decimal equality ignores trailing zeros, so replacing 2.5 with 2.500 is treated
				// as no change and raises no events.
				if ((this._PLANQTY != value))
				{
					this.OnPLANQTYChanging(value);
					this.SendPropertyChanging();
					this._PLANQTY = value;
					this.SendPropertyChanged("PLANQTY");
					this.OnPLANQTYChanged();
				}
			}
		}
		[Column(Storage="_ACTQTY", DbType="Decimal(18,3)")]
		public System.Nullable<decimal> ACTQTY
		{
			get
			{
				return this._ACTQTY;
			}
			set
			{
				if ((this._ACTQTY != value))
				{
					this.OnACTQTYChanging(value);
					this.SendPropertyChanging();
					this._ACTQTY = value;
					this.SendPropertyChanged("ACTQTY");
					this.OnACTQTYChanged();
				}
			}
		}
		[Column(Storage="_CustomerCode", DbType="NVarChar(50)")]
		public string CustomerCode
		{
			get
			{
				return this._CustomerCode;
			}
			set
			{
				if ((this._CustomerCode != value))
				{
					this.OnCustomerCodeChanging(value);
					this.SendPropertyChanging();
					this._CustomerCode = value;
					this.SendPropertyChanged("CustomerCode");
					this.OnCustomerCodeChanged();
				}
			}
		}
		[Column(Storage="_CUSTOMERNAME", DbType="NVarChar(50)")]
		public string CUSTOMERNAME
		{
			get
			{
				return this._CUSTOMERNAME;
			}
			set
			{
				if ((this._CUSTOMERNAME != value))
				{
					this.OnCUSTOMERNAMEChanging(value);
					this.SendPropertyChanging();
					this._CUSTOMERNAME = value;
					this.SendPropertyChanged("CUSTOMERNAME");
					this.OnCUSTOMERNAMEChanged();
				}
			}
		}
		/// <summary>
		/// MEMO is far wider than the other text columns at 2000 characters, but anything longer
		/// still fails when written.
		/// </summary>
		[Column(Storage="_MEMO", DbType="NVarChar(2000)")]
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
		/// Unlike the NVarChar columns, this column is VarChar and stores non-Unicode text, so
		/// characters outside the database code page may not come back unchanged.
		/// </summary>
		[Column(Storage="_cTVBatch", DbType="VarChar(50)")]
		public string cTVBatch
		{
			get
			{
				return this._cTVBatch;
			}
			set
			{
				if ((this._cTVBatch != value))
				{
					this.OncTVBatchChanging(value);
					this.SendPropertyChanging();
					this._cTVBatch = value;
					this.SendPropertyChanged("cTVBatch");
					this.OncTVBatchChanged();
				}
			}
		}
		/// <summary>
		/// SQL datetime stores time in steps of about 3 milliseconds, so a time written with finer
		/// precision comes back rounded when it is reloaded.
		/// </summary>
		[Column(Storage="_TransferTIME", DbType="DateTime")]
		public System.Nullable<System.DateTime> TransferTIME
		{
			get
			{
				return this._TransferTIME;
			}
			set
			{
				if ((this._TransferTIME != value))
				{
					this.OnTransferTIMEChanging(value);
					this.SendPropertyChanging();
					this._TransferTIME = value;
					this.SendPropertyChanged("TransferTIME");
					this.OnTransferTIMEChanged();
				}
			}
		}
		[Column(Storage="_TransferUSER", DbType="NVarChar(50)")]
		public string TransferUSER
		{
			get
			{
				return this._TransferUSER;
			}
			set
			{
				if ((this._TransferUSER != value))
				{
					this.OnTransferUSERChanging(value);
					this.SendPropertyChanging();
					this._TransferUSER = value;
					this.SendPropertyChanged("TransferUSER");
					this.OnTransferUSERChanged();
				}
			}
		}
		/// <summary>
		/// WorkPoint is required (NOT NULL) in both mapped tables.
		/// </summary>
		[Column(Storage="_WorkPoint", DbType="NVarChar(50) NOT NULL", CanBeNull=false)]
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
		/// MUSER and MUSERName are both NOT NULL, so each must be filled before insert, in addition
		/// to MTIME.
		/// </summary>
		[Column(Storage="_MUSER", DbType="NVarChar(50) NOT NULL", CanBeNull=false)]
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
		[Column(Storage="_MUSERName", DbType="NVarChar(50) NOT NULL", CanBeNull=false)]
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
		[Column(Storage="_MTIME", DbType="DateTime NOT NULL")]
		public System.DateTime MTIME
		{
			get
			{
				return this._MTIME;
			}
			set
			{
				// DateTime != compares ticks only and ignores Kind, so a UTC value and a local
				// value with equal ticks count as no change.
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
		/// <summary>
		/// EATTRIBUTE1 to EATTRIBUTE5 share one shape here: nullable NVarChar(100) with no
		/// constraint beyond length, and no meaning is attached to them in this class.
		/// </summary>
		[Column(Storage="_EATTRIBUTE1", DbType="NVarChar(100)")]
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
		[Column(Storage="_EATTRIBUTE2", DbType="NVarChar(100)")]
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
					this.OnEATTRIBUTE2Changing(value);
					this.SendPropertyChanging();
					this._EATTRIBUTE2 = value;
					this.SendPropertyChanged("EATTRIBUTE2");
					this.OnEATTRIBUTE2Changed();
				}
			}
		}
		[Column(Storage="_EATTRIBUTE3", DbType="NVarChar(100)")]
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
					this.OnEATTRIBUTE3Changing(value);
					this.SendPropertyChanging();
					this._EATTRIBUTE3 = value;
					this.SendPropertyChanged("EATTRIBUTE3");
					this.OnEATTRIBUTE3Changed();
				}
			}
		}
		[Column(Storage="_EATTRIBUTE4", DbType="NVarChar(100)")]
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
					this.OnEATTRIBUTE4Changing(value);
					this.SendPropertyChanging();
					this._EATTRIBUTE4 = value;
					this.SendPropertyChanged("EATTRIBUTE4");
					this.OnEATTRIBUTE4Changed();
				}
			}
		}
		[Column(Storage="_EATTRIBUTE5", DbType="NVarChar(100)")]
		public string EATTRIBUTE5
		{
			get
			{
				return this._EATTRIBUTE5;
			}
			set
			{
				if ((this._EATTRIBUTE5 != value))
				{
					this.OnEATTRIBUTE5Changing(value);
					this.SendPropertyChanging();
					this._EATTRIBUTE5 = value;
					this.SendPropertyChanged("EATTRIBUTE5");
					this.OnEATTRIBUTE5Changed();
				}
			}
		}
		/// <summary>
		/// Another Decimal(18,3) column, with the same range and trailing-zero equality as PLANQTY
		/// and ACTQTY.
		/// </summary>
		[Column(Storage="_iTVNum", DbType="Decimal(18,3)")]
		public System.Nullable<decimal> iTVNum
		{
			get
			{
				return this._iTVNum;
			}
			set
			{
				if ((this._iTVNum != value))
				{
					this.OniTVNumChanging(value);
					this.SendPropertyChanging();
					this._iTVNum = value;
					this.SendPropertyChanged("iTVNum");
					this.OniTVNumChanged();
				}
			}
		}
		/// <summary>
		/// Both events are raised only from the property setters; a direct write to a backing
		/// field, for example one made inside a partial hook or by the DataContext through the
		/// Storage field, raises neither event.
		/// </summary>
		public event PropertyChangingEventHandler PropertyChanging;
		public event PropertyChangedEventHandler PropertyChanged;
		/// <summary>
		/// With no subscriber this does nothing. Because it is virtual, a subclass can override it,
		/// which changes how every setter reports changes.
		/// </summary>
		protected virtual void SendPropertyChanging()
		{
			if ((this.PropertyChanging != null))
			{
				this.PropertyChanging(this, emptyChangingEventArgs);
			}
		}
		/// <summary>
		/// Unlike the changing event, this creates fresh args on each call so that listeners get
		/// the specific property name.
		/// </summary>
		protected virtual void SendPropertyChanged(System.String propertyName)
		{
			if ((this.PropertyChanged != null))
			{
				this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}
		#region Extensibility Method Definitions
		/// <summary>
		/// The hooks are partial methods. If no other part of the class implements one, the
		/// language drops its calls and the evaluation of their arguments, so they cost nothing
		/// until implemented. They return void and cannot cancel a change except by throwing.
		/// </summary>
		partial void OnCreated();
		/// <summary>
		/// A Changing hook receives the new value before the field is written; the matching Changed
		/// hook takes no argument and runs after PropertyChanged has been raised.
		/// </summary>
		partial void OnIDChanging(string value);
		partial void OnIDChanged();
		partial void OnTransferNOChanging(string value);
		partial void OnTransferNOChanged();
		partial void OnTransferLineChanging(int value);
		partial void OnTransferLineChanged();
		partial void OnORDERNOChanging(string value);
		partial void OnORDERNOChanged();
		partial void OnORDERLINEChanging(System.Nullable<int> value);
		partial void OnORDERLINEChanged();
		partial void OnFROMStorageCodeChanging(string value);
		partial void OnFROMStorageCodeChanged();
		partial void OnFROMStackCodeChanging(string value);
		partial void OnFROMStackCodeChanged();
		partial void OnTOStorageCodeChanging(string value);
		partial void OnTOStorageCodeChanged();
		partial void OnTOStackCodeChanging(string value);
		partial void OnTOStackCodeChanged();
		partial void OnTransferSTATUSChanging(string value);
		partial void OnTransferSTATUSChanged();
		partial void OnITEMCODEChanging(string value);
		partial void OnITEMCODEChanged();
		partial void OnPLANQTYChanging(System.Nullable<decimal> value);
		partial void OnPLANQTYChanged();
		partial void OnACTQTYChanging(System.Nullable<decimal> value);
		partial void OnACTQTYChanged();
		partial void OnCustomerCodeChanging(string value);
		partial void OnCustomerCodeChanged();
		partial void OnCUSTOMERNAMEChanging(string value);
		partial void OnCUSTOMERNAMEChanged();
		partial void OnMEMOChanging(string value);
		partial void OnMEMOChanged();
		partial void OncTVBatchChanging(string value);
		partial void OncTVBatchChanged();
		partial void OnTransferTIMEChanging(System.Nullable<System.DateTime> value);
		partial void OnTransferTIMEChanged();
		partial void OnTransferUSERChanging(string value);
		partial void OnTransferUSERChanged();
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
		partial void OnEATTRIBUTE2Changing(string value);
		partial void OnEATTRIBUTE2Changed();
		partial void OnEATTRIBUTE3Changing(string value);
		partial void OnEATTRIBUTE3Changed();
		partial void OnEATTRIBUTE4Changing(string value);
		partial void OnEATTRIBUTE4Changed();
		partial void OnEATTRIBUTE5Changing(string value);
		partial void OnEATTRIBUTE5Changed();
		partial void OniTVNumChanging(System.Nullable<decimal> value);
		partial void OniTVNumChanged();
		#endregion
	}
	
	[Table(Name="dbo.ICSLOTONWIPCheck")]
	public partial class ICSLOTONWIPCheck : INotifyPropertyChanging, INotifyPropertyChanged
	{
		/// <summary>
		/// Shared empty-name args, as in LANTAVIATransVouchs: PropertyChanging listeners cannot tell
		/// which property is changing.
		/// </summary>
		private static System.ComponentModel.PropertyChangingEventArgs emptyChangingEventArgs = new System.ComponentModel.PropertyChangingEventArgs(String.Empty);
		/// <summary>
		/// Same field-per-column layout as LANTAVIATransVouchs; _ID is again the primary key, while
		/// _Iden is a separate counter filled in by the database.
		/// </summary>
		private string _ID;
		private string _ONWIPID;
		/// <summary>
		/// Result, TResult and RResult each go with a user field and a nullable time field
		/// (USER/TIME, TUSER/TTIME, RUSER/RTIME). All nine may be null, and nothing here links
		/// them, so setting one leaves the others as they were.
		/// </summary>
		private string _Result;
		private string _USER;
		private System.Nullable<System.DateTime> _TIME;
		private string _TResult;
		private string _TUSER;
		private System.Nullable<System.DateTime> _TTIME;
		private string _RResult;
		private string _RUSER;
		private System.Nullable<System.DateTime> _RTIME;
		private string _MUSER;
		private string _MUSERName;
		/// <summary>
		/// As in the other table, MTIME defaults to DateTime.MinValue and has to be set before
		/// insert to fit the SQL datetime range.
		/// </summary>
		private System.DateTime _MTIME;
		private string _WorkPoint;
		private string _EATTRIBUTE1;
		/// <summary>
		/// A plain int that stays 0 on a new entity until the database supplies a value after
		/// insert.
		/// </summary>
		private int _Iden;
		/// <summary>
		/// Only OnCreated runs here, so ID, ONWIPID, MUSER, MUSERName and WorkPoint start as null
		/// and must be set before insert.
		/// </summary>
		public ICSLOTONWIPCheck()
		{
			OnCreated();
		}
		/// <summary>
		/// The key is ID, not the identity column Iden, so rows are tracked and updated by ID.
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
		/// A required text column; null fails the NOT NULL constraint on insert.
		/// </summary>
		[Column(Storage="_ONWIPID", DbType="NVarChar(50) NOT NULL", CanBeNull=false)]
		public string ONWIPID
		{
			get
			{
				return this._ONWIPID;
			}
			set
			{
				if ((this._ONWIPID != value))
				{
					this.OnONWIPIDChanging(value);
					this.SendPropertyChanging();
					this._ONWIPID = value;
					this.SendPropertyChanged("ONWIPID");
					this.OnONWIPIDChanged();
				}
			}
		}
		[Column(Storage="_Result", DbType="NVarChar(50)")]
		public string Result
		{
			get
			{
				return this._Result;
			}
			set
			{
				if ((this._Result != value))
				{
					this.OnResultChanging(value);
					this.SendPropertyChanging();
					this._Result = value;
					this.SendPropertyChanged("Result");
					this.OnResultChanged();
				}
			}
		}
		/// <summary>
		/// USER is a reserved word in T-SQL, so the column name is bracketed to quote it in the
		/// generated SQL, while the property keeps the name USER.
		/// </summary>
		[Column(Name="[USER]", Storage="_USER", DbType="NVarChar(50)")]
		public string USER
		{
			get
			{
				return this._USER;
			}
			set
			{
				if ((this._USER != value))
				{
					this.OnUSERChanging(value);
					this.SendPropertyChanging();
					this._USER = value;
					this.SendPropertyChanged("USER");
					this.OnUSERChanged();
				}
			}
		}
		[Column(Storage="_TIME", DbType="DateTime")]
		public System.Nullable<System.DateTime> TIME
		{
			get
			{
				return this._TIME;
			}
			set
			{
				// The same lifted comparison as ORDERLINE, applied to DateTime?: null to a time is
				// a change, and null to null is not.
				if ((this._TIME != value))
				{
					this.OnTIMEChanging(value);
					this.SendPropertyChanging();
					this._TIME = value;
					this.SendPropertyChanged("TIME");
					this.OnTIMEChanged();
				}
			}
		}
		[Column(Storage="_TResult", DbType="NVarChar(50)")]
		public string TResult
		{
			get
			{
				return this._TResult;
			}
			set
			{
				if ((this._TResult != value))
				{
					this.OnTResultChanging(value);
					this.SendPropertyChanging();
					this._TResult = value;
					this.SendPropertyChanged("TResult");
					this.OnTResultChanged();
				}
			}
		}
		[Column(Storage="_TUSER", DbType="NVarChar(50)")]
		public string TUSER
		{
			get
			{
				return this._TUSER;
			}
			set
			{
				if ((this._TUSER != value))
				{
					this.OnTUSERChanging(value);
					this.SendPropertyChanging();
					this._TUSER = value;
					this.SendPropertyChanged("TUSER");
					this.OnTUSERChanged();
				}
			}
		}
		[Column(Storage="_TTIME", DbType="DateTime")]
		public System.Nullable<System.DateTime> TTIME
		{
			get
			{
				return this._TTIME;
			}
			set
			{
				if ((this._TTIME != value))
				{
					this.OnTTIMEChanging(value);
					this.SendPropertyChanging();
					this._TTIME = value;
					this.SendPropertyChanged("TTIME");
					this.OnTTIMEChanged();
				}
			}
		}
		[Column(Storage="_RResult", DbType="NVarChar(50)")]
		public string RResult
		{
			get
			{
				return this._RResult;
			}
			set
			{
				if ((this._RResult != value))
				{
					this.OnRResultChanging(value);
					this.SendPropertyChanging();
					this._RResult = value;
					this.SendPropertyChanged("RResult");
					this.OnRResultChanged();
				}
			}
		}
		[Column(Storage="_RUSER", DbType="NVarChar(50)")]
		public string RUSER
		{
			get
			{
				return this._RUSER;
			}
			set
			{
				if ((this._RUSER != value))
				{
					this.OnRUSERChanging(value);
					this.SendPropertyChanging();
					this._RUSER = value;
					this.SendPropertyChanged("RUSER");
					this.OnRUSERChanged();
				}
			}
		}
		[Column(Storage="_RTIME", DbType="DateTime")]
		public System.Nullable<System.DateTime> RTIME
		{
			get
			{
				return this._RTIME;
			}
			set
			{
				if ((this._RTIME != value))
				{
					this.OnRTIMEChanging(value);
					this.SendPropertyChanging();
					this._RTIME = value;
					this.SendPropertyChanged("RTIME");
					this.OnRTIMEChanged();
				}
			}
		}
		/// <summary>
		/// MUSER, MUSERName, MTIME and WorkPoint carry the same NOT NULL mappings as in
		/// LANTAVIATransVouchs.
		/// </summary>
		[Column(Storage="_MUSER", DbType="NVarChar(50) NOT NULL", CanBeNull=false)]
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
		[Column(Storage="_MUSERName", DbType="NVarChar(50) NOT NULL", CanBeNull=false)]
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
		[Column(Storage="_MTIME", DbType="DateTime NOT NULL")]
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
		[Column(Storage="_WorkPoint", DbType="NVarChar(50) NOT NULL", CanBeNull=false)]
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
		/// Half the width of EATTRIBUTE1 in LANTAVIATransVouchs; values longer than 50 characters fail
		/// on submit.
		/// </summary>
		[Column(Storage="_EATTRIBUTE1", DbType="NVarChar(50)")]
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
		/// IsDbGenerated leaves Iden out of the INSERT, so the database assigns it, and
		/// AutoSync.Always reads it back after both insert and update. A value set in code is
		/// therefore never stored and is replaced at the next sync.
		/// </summary>
		[Column(Storage="_Iden", AutoSync=AutoSync.Always, DbType="Int NOT NULL IDENTITY", IsDbGenerated=true)]
		public int Iden
		{
			get
			{
				return this._Iden;
			}
			set
			{
				// The setter still runs the full event sequence when called from code, even though
				// any value assigned here does not reach the database.
				if ((this._Iden != value))
				{
					this.OnIdenChanging(value);
					this.SendPropertyChanging();
					this._Iden = value;
					this.SendPropertyChanged("Iden");
					this.OnIdenChanged();
				}
			}
		}
		/// <summary>
		/// These events behave as in LANTAVIATransVouchs: they fire only from the setters, with
		/// PropertyChanging carrying the shared empty-name args.
		/// </summary>
		public event PropertyChangingEventHandler PropertyChanging;
		public event PropertyChangedEventHandler PropertyChanged;
		/// <summary>
		/// Does nothing when no subscriber is attached; because it is virtual, overriding it
		/// changes reporting for every property of this class.
		/// </summary>
		protected virtual void SendPropertyChanging()
		{
			if ((this.PropertyChanging != null))
			{
				this.PropertyChanging(this, emptyChangingEventArgs);
			}
		}
		/// <summary>
		/// A new PropertyChangedEventArgs is created on each call so the property name reaches
		/// listeners.
		/// </summary>
		protected virtual void SendPropertyChanged(System.String propertyName)
		{
			if ((this.PropertyChanged != null))
			{
				this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}
		#region Extensibility Method Definitions
		/// <summary>
		/// As in the other class, these partial hooks are dropped when unimplemented and can only
		/// stop a change by throwing from a Changing hook.
		/// </summary>
		partial void OnCreated();
		partial void OnIDChanging(string value);
		partial void OnIDChanged();
		partial void OnONWIPIDChanging(string value);
		partial void OnONWIPIDChanged();
		partial void OnResultChanging(string value);
		partial void OnResultChanged();
		partial void OnUSERChanging(string value);
		partial void OnUSERChanged();
		partial void OnTIMEChanging(System.Nullable<System.DateTime> value);
		partial void OnTIMEChanged();
		partial void OnTResultChanging(string value);
		partial void OnTResultChanged();
		partial void OnTUSERChanging(string value);
		partial void OnTUSERChanged();
		partial void OnTTIMEChanging(System.Nullable<System.DateTime> value);
		partial void OnTTIMEChanged();
		partial void OnRResultChanging(string value);
		partial void OnRResultChanged();
		partial void OnRUSERChanging(string value);
		partial void OnRUSERChanged();
		partial void OnRTIMEChanging(System.Nullable<System.DateTime> value);
		partial void OnRTIMEChanged();
		partial void OnMUSERChanging(string value);
		partial void OnMUSERChanged();
		partial void OnMUSERNameChanging(string value);
		partial void OnMUSERNameChanged();
		partial void OnMTIMEChanging(System.DateTime value);
		partial void OnMTIMEChanged();
		partial void OnWorkPointChanging(string value);
		partial void OnWorkPointChanged();
		partial void OnEATTRIBUTE1Changing(string value);
		partial void OnEATTRIBUTE1Changed();
		/// <summary>
		/// Because Iden names a Storage field, values the DataContext loads or syncs back are
		/// written to _Iden directly and do not pass through these hooks.
		/// </summary>
		partial void OnIdenChanging(int value);
		partial void OnIdenChanged();
		#endregion
	}
}
#pragma warning restore 1591
