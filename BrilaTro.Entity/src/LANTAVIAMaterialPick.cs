/*
 * Holds one database row of material pick data as typed properties that LINQ to SQL reads and
 * writes through the private fields named in each ColumnAttribute. Every setter follows the same
 * sequence: compare the incoming value with the stored one, call SendPropertyChanging, store the
 * value, then call SendPropertyChanged with the property's name. A DataContext subscribed to
 * PropertyChanging therefore hears about an edit before the field moves, so it can keep the old
 * value for change tracking and for the UPDATE it builds later. The instance holds no state beyond
 * these fields and the two event delegates.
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
	/// Maps one row of dbo.LANTAVIAMaterialPick for LINQ to SQL. Because the class raises
	/// PropertyChanging before every real edit, the DataContext can record the original value only
	/// when a change starts. Objects that never raise it have to be snapshotted in full when they
	/// are attached.
	/// </summary>
	[global::System.Data.Linq.Mapping.TableAttribute(Name="dbo.LANTAVIAMaterialPick")]
	public class LANTAVIAMaterialPick : INotifyPropertyChanging, INotifyPropertyChanged
	{
		
		/// <summary>
		/// One shared argument object with an empty property name is passed for every
		/// PropertyChanging event from every instance, so a change notice allocates nothing.
		/// Listeners learn that some property is about to change, but not which one.
		/// </summary>
		private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);
		
		/// <summary>
		/// Because each ColumnAttribute names this kind of field as its Storage, LINQ to SQL fills
		/// the fields directly when it materializes a row. That bypasses the setters, so loading
		/// raises no events.
		/// </summary>
		private string _ID;
		
		private string _VouchCode;
		
		private string _VouchRow;
		
		private string _MOCode;
		
		private string _MORow;
		
		private string _InvCode;
		
		private string _ORDERNO;
		
		private string _SubInvCode;
		
		/// <summary>
		/// Non-nullable decimals start at zero on a new instance, so an unset Quantity or
		/// HasQuantity is written as 0, not NULL. The column's scale of three places is not
		/// enforced here, and a C# decimal can hold more digits than the column stores.
		/// </summary>
		private decimal _Quantity;
		
		/// <summary>
		/// The nullable counterparts start as null and map to NULL in their nullable Decimal(18,3)
		/// columns.
		/// </summary>
		private System.Nullable<decimal> _DemandQuantity;
		
		private System.Nullable<decimal> _SupplyQuantity;
		
		private System.Nullable<decimal> _BackQuantity;
		
		private decimal _HasQuantity;
		
		private string _MoveType;
		
		private string _Sign;
		
		private string _WHCode;
		
		private string _ComUnitCode;
		
		private string _Did;
		
		private string _LotNo;
		
		private string _Reservation;
		
		private string _ReservationRow;
		
		private string _DeleteStatus;
		
		private string _VoucherNO;
		
		private string _Year;
		
		private System.Nullable<System.DateTime> _VoucherDate;
		
		private string _Status;
		
		/// <summary>
		/// Has three states, null, true and false, matching a nullable Bit column.
		/// </summary>
		private System.Nullable<bool> _Writeback;
		
		private string _MUSER;

		private string _MUSERName;

		/// <summary>
		/// Defaults to DateTime.MinValue on a new instance, which lies before the earliest value
		/// the SQL DateTime type accepts, so MTIME has to be assigned before the row is inserted.
		/// </summary>
		private System.DateTime _MTIME;
		
		private string _WorkPoint;
		
		private string _EATTRIBUTE;


		/// <summary>
		/// Raised just before a field changes; the argument never names the property, because
		/// SendPropertyChanging always passes the shared empty instance.
		/// </summary>
		public event PropertyChangingEventHandler PropertyChanging;
		
		/// <summary>
		/// Raised after a field changes, carrying the property name exactly as written in the
		/// setter.
		/// </summary>
		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Sets nothing, so required string columns such as ID, VouchCode and WorkPoint stay null
		/// until assigned. The setters themselves do not reject null.
		/// </summary>
		public LANTAVIAMaterialPick()
		{
		}
		
		/// <summary>
		/// The primary key that LINQ to SQL uses to identify this row in its identity cache. Its
		/// setter raises the same events as any other column, so nothing here stops a key change on
		/// an object that is already tracked.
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
				// String != compares contents, so assigning an equal but separate string instance
				// raises no events.
				if ((this._ID != value))
				{
					// Must run before the assignment, so that a listener taking a snapshot at this
					// point still sees the old ID.
					this.SendPropertyChanging();
					this._ID = value;
					// The name must match the property exactly, because it is passed unchecked to
					// listeners that look properties up by name.
					this.SendPropertyChanged("ID");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_VouchCode", DbType="NVarChar(50) NOT NULL", CanBeNull=false)]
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
					this.SendPropertyChanging();
					this._VouchCode = value;
					this.SendPropertyChanged("VouchCode");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_VouchRow", DbType="NVarChar(50) NOT NULL", CanBeNull=false)]
		public string VouchRow
		{
			get
			{
				return this._VouchRow;
			}
			set
			{
				if ((this._VouchRow != value))
				{
					this.SendPropertyChanging();
					this._VouchRow = value;
					this.SendPropertyChanged("VouchRow");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_MOCode", DbType="NVarChar(50) NOT NULL", CanBeNull=false)]
		public string MOCode
		{
			get
			{
				return this._MOCode;
			}
			set
			{
				if ((this._MOCode != value))
				{
					this.SendPropertyChanging();
					this._MOCode = value;
					this.SendPropertyChanged("MOCode");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_MORow", DbType="NVarChar(50) NOT NULL", CanBeNull=false)]
		public string MORow
		{
			get
			{
				return this._MORow;
			}
			set
			{
				if ((this._MORow != value))
				{
					this.SendPropertyChanging();
					this._MORow = value;
					this.SendPropertyChanged("MORow");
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
		
		/// <summary>
		/// Unlike the NOT NULL columns above, ORDERNO has no CanBeNull=false, so null is an
		/// ordinary value here.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_ORDERNO", DbType="NVarChar(50)")]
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
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_SubInvCode", DbType="NVarChar(50) NOT NULL", CanBeNull=false)]
		public string SubInvCode
		{
			get
			{
				return this._SubInvCode;
			}
			set
			{
				if ((this._SubInvCode != value))
				{
					this.SendPropertyChanging();
					this._SubInvCode = value;
					this.SendPropertyChanged("SubInvCode");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Quantity", DbType="Decimal(18,3) NOT NULL")]
		public decimal Quantity
		{
			get
			{
				return this._Quantity;
			}
			set
			{
				// Decimal != compares numeric value and ignores trailing zeros. Changing Quantity
				// from 2.5m to 2.50m raises nothing, while changing it from 2.5m to 2.501m raises
				// both events.
				if ((this._Quantity != value))
				{
					this.SendPropertyChanging();
					this._Quantity = value;
					this.SendPropertyChanged("Quantity");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_DemandQuantity", DbType="Decimal(18,3)")]
		public System.Nullable<decimal> DemandQuantity
		{
			get
			{
				return this._DemandQuantity;
			}
			set
			{
				// This is a lifted comparison on Nullable<decimal>. Null to null counts as equal
				// and raises nothing, but null to 0m counts as a change, so both clearing a value
				// and filling it with zero are noticed.
				if ((this._DemandQuantity != value))
				{
					this.SendPropertyChanging();
					this._DemandQuantity = value;
					this.SendPropertyChanged("DemandQuantity");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_SupplyQuantity", DbType="Decimal(18,3)")]
		public System.Nullable<decimal> SupplyQuantity
		{
			get
			{
				return this._SupplyQuantity;
			}
			set
			{
				if ((this._SupplyQuantity != value))
				{
					this.SendPropertyChanging();
					this._SupplyQuantity = value;
					this.SendPropertyChanged("SupplyQuantity");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_BackQuantity", DbType="Decimal(18,3)")]
		public System.Nullable<decimal> BackQuantity
		{
			get
			{
				return this._BackQuantity;
			}
			set
			{
				if ((this._BackQuantity != value))
				{
					this.SendPropertyChanging();
					this._BackQuantity = value;
					this.SendPropertyChanged("BackQuantity");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_HasQuantity", DbType="Decimal(18,3) NOT NULL")]
		public decimal HasQuantity
		{
			get
			{
				return this._HasQuantity;
			}
			set
			{
				if ((this._HasQuantity != value))
				{
					this.SendPropertyChanging();
					this._HasQuantity = value;
					this.SendPropertyChanged("HasQuantity");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_MoveType", DbType="NVarChar(50) NOT NULL", CanBeNull=false)]
		public string MoveType
		{
			get
			{
				return this._MoveType;
			}
			set
			{
				if ((this._MoveType != value))
				{
					this.SendPropertyChanging();
					this._MoveType = value;
					this.SendPropertyChanged("MoveType");
				}
			}
		}
		
		/// <summary>
		/// Char(5) is fixed-length, so SQL Server pads shorter values with spaces. A Sign saved as
		/// Y comes back as Y followed by four spaces, and comparing that with Y using != finds a
		/// difference. The same holds for DeleteStatus and Year.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Sign", DbType="Char(5)")]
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
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_ComUnitCode", DbType="NVarChar(50)")]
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
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Did", DbType="NVarChar(50)")]
		public string Did
		{
			get
			{
				return this._Did;
			}
			set
			{
				if ((this._Did != value))
				{
					this.SendPropertyChanging();
					this._Did = value;
					this.SendPropertyChanged("Did");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_LotNo", DbType="NVarChar(50)")]
		public string LotNo
		{
			get
			{
				return this._LotNo;
			}
			set
			{
				if ((this._LotNo != value))
				{
					this.SendPropertyChanging();
					this._LotNo = value;
					this.SendPropertyChanged("LotNo");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Reservation", DbType="NVarChar(50)")]
		public string Reservation
		{
			get
			{
				return this._Reservation;
			}
			set
			{
				if ((this._Reservation != value))
				{
					this.SendPropertyChanging();
					this._Reservation = value;
					this.SendPropertyChanged("Reservation");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_ReservationRow", DbType="NVarChar(50)")]
		public string ReservationRow
		{
			get
			{
				return this._ReservationRow;
			}
			set
			{
				if ((this._ReservationRow != value))
				{
					this.SendPropertyChanging();
					this._ReservationRow = value;
					this.SendPropertyChanged("ReservationRow");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_DeleteStatus", DbType="Char(5)")]
		public string DeleteStatus
		{
			get
			{
				return this._DeleteStatus;
			}
			set
			{
				if ((this._DeleteStatus != value))
				{
					this.SendPropertyChanging();
					this._DeleteStatus = value;
					this.SendPropertyChanged("DeleteStatus");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_VoucherNO", DbType="NVarChar(50)")]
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
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Year", DbType="Char(5)")]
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
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_VoucherDate", DbType="DateTime")]
		public System.Nullable<System.DateTime> VoucherDate
		{
			get
			{
				return this._VoucherDate;
			}
			set
			{
				// The nullable DateTime comparison is lifted like the decimal ones. Two DateTime
				// values that differ only in Kind compare equal, because DateTime equality checks
				// ticks alone.
				if ((this._VoucherDate != value))
				{
					this.SendPropertyChanging();
					this._VoucherDate = value;
					this.SendPropertyChanged("VoucherDate");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Status", DbType="NVarChar(50)")]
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
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Writeback", DbType="Bit")]
		public System.Nullable<bool> Writeback
		{
			get
			{
				return this._Writeback;
			}
			set
			{
				// Moving from null to false counts as a change, because the lifted != treats null
				// as unequal to any value.
				if ((this._Writeback != value))
				{
					this.SendPropertyChanging();
					this._Writeback = value;
					this.SendPropertyChanged("Writeback");
				}
			}
		}
		
		/// <summary>
		/// MUSER and MUSERName allow 40 characters instead of the 50 used by most string columns;
		/// the setter does not check length.
		/// </summary>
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
					this.SendPropertyChanging();
					this._MUSERName = value;
					this.SendPropertyChanged("MUSERName");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_MTIME", DbType="DateTime NOT NULL")]
		public System.DateTime MTIME
		{
			get
			{
				return this._MTIME;
			}
			set
			{
				// Plain DateTime != compares ticks, so setting MTIME to the same instant again
				// raises no events.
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
		/// An optional NVarChar(40) column; like every setter here, it raises events only when the
		/// stored value actually differs.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_EATTRIBUTE", DbType="NVarChar(40)")]
		public string EATTRIBUTE
		{
			get
			{
				return this._EATTRIBUTE;
			}
			set
			{
				if ((this._EATTRIBUTE != value))
				{
					this.SendPropertyChanging();
					this._EATTRIBUTE = value;
					this.SendPropertyChanged("EATTRIBUTE");
				}
			}
		}


		/// <summary>
		/// Virtual, so a subclass can add work or suppress the notice. With no subscriber attached,
		/// for example on an object not tracked by a DataContext, it does nothing.
		/// </summary>
		protected virtual void SendPropertyChanging()
		{
			if ((this.PropertyChanging != null))
			{
				this.PropertyChanging(this, emptyChangingEventArgs);
			}
		}
		
		protected virtual void SendPropertyChanged(String propertyName)
		{
			if ((this.PropertyChanged != null))
			{
				// A new argument object is built on each call because, unlike the changing notice,
				// this one carries the property name.
				this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}
	}
}
