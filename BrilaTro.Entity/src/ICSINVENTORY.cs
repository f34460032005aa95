/*
 * Represents one row of the dbo.ICSINVENTORY table as a LINQ to SQL entity, with one mapped
 * property per column. Each property keeps its value in the private field named by its Storage
 * setting. Each setter does nothing if the new value equals the current one. Otherwise it raises
 * PropertyChanging, stores the value, then raises PropertyChanged with the property's name. This
 * gives a DataContext or a UI binding the chance to capture the old state before the write and
 * react to the new one after it.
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
	/// Binds the class to the dbo.ICSINVENTORY table, so LINQ to SQL builds queries and inserts
	/// against that table from the ColumnAttribute settings on each property below.
	/// </summary>
	[global::System.Data.Linq.Mapping.TableAttribute(Name="dbo.ICSINVENTORY")]
	public class ICSINVENTORY : INotifyPropertyChanging, INotifyPropertyChanged
	{
		
		/// <summary>
		/// One shared instance serves every PropertyChanging call, so the setters allocate nothing
		/// for this event. Its empty property name means a listener cannot tell from the arguments
		/// which property is about to change.
		/// </summary>
		private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);
		
		/// <summary>
		/// Backs ID, the primary key column, so this field's value decides which database row the
		/// object stands for.
		/// </summary>
		private string _ID;
		
		private string _INVCODE;
		
		private string _INVNAME;
		
		private string _INVDESC;
		
		private string _INVUOM;
		
		private string _INVTYPE;
		
		private string _INVCLASS;
		
		private string _INVMACHINETYPE;
		
		private string _INVVOLUME;
		
		private string _INVMODELCODE;
		
		private string _INVEXPORTIMPORT;
		
		private string _INVMODELGROUP;
		
		private string _INVGROUP;
		
		private string _INVGROUPDESC;
		
		private string _INVCONTROLTYPE;
		
		private string _MUSER;
		
		private string _MUSERName;
		
		/// <summary>
		/// A new instance leaves this at the default DateTime value, which lies outside the range
		/// of the SQL DateTime type. MTIME therefore needs a real value before the row is inserted.
		/// </summary>
		private System.DateTime _MTIME;
		
		private string _WorkPoint;
		
		private string _EATTRIBUTE1;
		
		private string _INVPARSETYPE;
		
		private string _CHECKSTATUS;
		
		private string _INVCHECKTYPE;
		
		private System.Nullable<int> _SNLENGTH;
		
		private string _VENDORCODE;
		
		private string _ROHS;
		
		private string _NeedVendor;
		
		private System.Nullable<int> _INVShelfLife;
		
		private System.Nullable<int> _INVCARTONQTY;
		
		private System.Nullable<int> _ITEMBURNINQTY;
		
		private System.Nullable<decimal> _ELECTRICCURRENTMINVALUE;
		
		private System.Nullable<decimal> _ELECTRICCURRENTMAXVALUE;
		
		/// <summary>
		/// Non-nullable int that starts at zero, so an unset PCBACOUNT is written as 0 rather than
		/// NULL.
		/// </summary>
		private int _PCBACOUNT;
		
		private string _CHKITEMOP;
		
		private string _ISSMT;

		private string _INVSTD;
		
		private System.Nullable<decimal> _fInExcess;

        public event PropertyChangingEventHandler PropertyChanging;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The constructor sets nothing, so every string field starts as null, including those
        /// mapped to NOT NULL columns such as ID, INVCODE, INVTYPE, INVCLASS, MUSER and WorkPoint.
        /// Callers have to fill these before the entity is saved.
        /// </summary>
        public ICSINVENTORY()
        {
        }

        /// <summary>
        /// IsPrimaryKey makes ID the identity LINQ to SQL uses to match this object to its row.
        /// CanBeNull=false mirrors the NOT NULL column.
        /// </summary>
        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_ID", DbType="NVarChar(40) NOT NULL", CanBeNull=false, IsPrimaryKey=true)]
		public string ID
		{
			get
			{
				return this._ID;
			}
			set
			{
				// String inequality compares contents, not references. Assigning a new string
				// equal to the current one, such as "A01" over "A01", raises no events and changes
				// nothing.
				if ((this._ID != value))
				{
					// PropertyChanging fires while the field still holds the old value, so a
					// listener that snapshots the entity here sees the pre-change state. Moving
					// this call after the assignment would hand it the new value instead.
					this.SendPropertyChanging();
					this._ID = value;
					// Raised only after the field is updated, so a handler that reads ID back gets
					// the new value.
					this.SendPropertyChanged("ID");
				}
			}
		}
		
		/// <summary>
		/// The setter does not check length. A string longer than 50 characters is only rejected,
		/// if at all, by the database when the row is saved.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_INVCODE", DbType="NVarChar(50) NOT NULL", CanBeNull=false)]
		public string INVCODE
		{
			get
			{
				return this._INVCODE;
			}
			set
			{
				if ((this._INVCODE != value))
				{
					this.SendPropertyChanging();
					this._INVCODE = value;
					this.SendPropertyChanged("INVCODE");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_INVNAME", DbType="NVarChar(120)")]
		public string INVNAME
		{
			get
			{
				return this._INVNAME;
			}
			set
			{
				if ((this._INVNAME != value))
				{
					this.SendPropertyChanging();
					this._INVNAME = value;
					this.SendPropertyChanged("INVNAME");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_INVDESC", DbType="NVarChar(200)")]
		public string INVDESC
		{
			get
			{
				return this._INVDESC;
			}
			set
			{
				if ((this._INVDESC != value))
				{
					this.SendPropertyChanging();
					this._INVDESC = value;
					this.SendPropertyChanged("INVDESC");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_INVUOM", DbType="NVarChar(40)")]
		public string INVUOM
		{
			get
			{
				return this._INVUOM;
			}
			set
			{
				if ((this._INVUOM != value))
				{
					this.SendPropertyChanging();
					this._INVUOM = value;
					this.SendPropertyChanged("INVUOM");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_INVTYPE", DbType="NVarChar(80) NOT NULL", CanBeNull=false)]
		public string INVTYPE
		{
			get
			{
				return this._INVTYPE;
			}
			set
			{
				if ((this._INVTYPE != value))
				{
					this.SendPropertyChanging();
					this._INVTYPE = value;
					this.SendPropertyChanged("INVTYPE");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_INVCLASS", DbType="NVarChar(50) NOT NULL", CanBeNull=false)]
		public string INVCLASS
		{
			get
			{
				return this._INVCLASS;
			}
			set
			{
				if ((this._INVCLASS != value))
				{
					this.SendPropertyChanging();
					this._INVCLASS = value;
					this.SendPropertyChanged("INVCLASS");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_INVMACHINETYPE", DbType="NVarChar(40)")]
		public string INVMACHINETYPE
		{
			get
			{
				return this._INVMACHINETYPE;
			}
			set
			{
				if ((this._INVMACHINETYPE != value))
				{
					this.SendPropertyChanging();
					this._INVMACHINETYPE = value;
					this.SendPropertyChanged("INVMACHINETYPE");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_INVVOLUME", DbType="NVarChar(40)")]
		public string INVVOLUME
		{
			get
			{
				return this._INVVOLUME;
			}
			set
			{
				if ((this._INVVOLUME != value))
				{
					this.SendPropertyChanging();
					this._INVVOLUME = value;
					this.SendPropertyChanged("INVVOLUME");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_INVMODELCODE", DbType="NVarChar(40)")]
		public string INVMODELCODE
		{
			get
			{
				return this._INVMODELCODE;
			}
			set
			{
				if ((this._INVMODELCODE != value))
				{
					this.SendPropertyChanging();
					this._INVMODELCODE = value;
					this.SendPropertyChanged("INVMODELCODE");
				}
			}
		}
		
		/// <summary>
		/// One of the NOT NULL string columns. The null it holds after construction has to be
		/// replaced before an insert.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_INVEXPORTIMPORT", DbType="NVarChar(40) NOT NULL", CanBeNull=false)]
		public string INVEXPORTIMPORT
		{
			get
			{
				return this._INVEXPORTIMPORT;
			}
			set
			{
				if ((this._INVEXPORTIMPORT != value))
				{
					this.SendPropertyChanging();
					this._INVEXPORTIMPORT = value;
					this.SendPropertyChanged("INVEXPORTIMPORT");
				}
			}
		}

        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_INVMODELGROUP", DbType="NVarChar(40)")]
		public string INVMODELGROUP
		{
			get
			{
				return this._INVMODELGROUP;
			}
			set
			{
				if ((this._INVMODELGROUP != value))
				{
					this.SendPropertyChanging();
					this._INVMODELGROUP = value;
					this.SendPropertyChanged("INVMODELGROUP");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_INVGROUP", DbType="NVarChar(40)")]
		public string INVGROUP
		{
			get
			{
				return this._INVGROUP;
			}
			set
			{
				if ((this._INVGROUP != value))
				{
					this.SendPropertyChanging();
					this._INVGROUP = value;
					this.SendPropertyChanged("INVGROUP");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_INVGROUPDESC", DbType="NVarChar(40)")]
		public string INVGROUPDESC
		{
			get
			{
				return this._INVGROUPDESC;
			}
			set
			{
				if ((this._INVGROUPDESC != value))
				{
					this.SendPropertyChanging();
					this._INVGROUPDESC = value;
					this.SendPropertyChanged("INVGROUPDESC");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_INVCONTROLTYPE", DbType="NVarChar(40) NOT NULL", CanBeNull=false)]
		public string INVCONTROLTYPE
		{
			get
			{
				return this._INVCONTROLTYPE;
			}
			set
			{
				if ((this._INVCONTROLTYPE != value))
				{
					this.SendPropertyChanging();
					this._INVCONTROLTYPE = value;
					this.SendPropertyChanged("INVCONTROLTYPE");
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
		
		/// <summary>
		/// DateTime NOT NULL, matching the non-nullable System.DateTime field. The property has no
		/// nullable form, so the column cannot be cleared through it.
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
				// DateTime equality compares ticks only, so two values with the same ticks but a
				// different Kind count as equal and raise no events.
				if ((this._MTIME != value))
				{
					this.SendPropertyChanging();
					this._MTIME = value;
					this.SendPropertyChanged("MTIME");
				}
			}
		}
		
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
					this.SendPropertyChanging();
					this._EATTRIBUTE1 = value;
					this.SendPropertyChanged("EATTRIBUTE1");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_INVPARSETYPE", DbType="NVarChar(100)")]
		public string INVPARSETYPE
		{
			get
			{
				return this._INVPARSETYPE;
			}
			set
			{
				if ((this._INVPARSETYPE != value))
				{
					this.SendPropertyChanging();
					this._INVPARSETYPE = value;
					this.SendPropertyChanged("INVPARSETYPE");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_CHECKSTATUS", DbType="NVarChar(40)")]
		public string CHECKSTATUS
		{
			get
			{
				return this._CHECKSTATUS;
			}
			set
			{
				if ((this._CHECKSTATUS != value))
				{
					this.SendPropertyChanging();
					this._CHECKSTATUS = value;
					this.SendPropertyChanged("CHECKSTATUS");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_INVCHECKTYPE", DbType="NVarChar(40)")]
		public string INVCHECKTYPE
		{
			get
			{
				return this._INVCHECKTYPE;
			}
			set
			{
				if ((this._INVCHECKTYPE != value))
				{
					this.SendPropertyChanging();
					this._INVCHECKTYPE = value;
					this.SendPropertyChanged("INVCHECKTYPE");
				}
			}
		}
		
		/// <summary>
		/// Comparing nullable ints uses lifted operators: null against null counts as equal and
		/// raises nothing, while null against 5 counts as different and raises both events.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_SNLENGTH", DbType="Int")]
		public System.Nullable<int> SNLENGTH
		{
			get
			{
				return this._SNLENGTH;
			}
			set
			{
				if ((this._SNLENGTH != value))
				{
					this.SendPropertyChanging();
					this._SNLENGTH = value;
					this.SendPropertyChanged("SNLENGTH");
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
					this.SendPropertyChanging();
					this._VENDORCODE = value;
					this.SendPropertyChanged("VENDORCODE");
				}
			}
		}
		
		/// <summary>
		/// The narrowest string column in the mapping, at 15 characters.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_ROHS", DbType="NVarChar(15)")]
		public string ROHS
		{
			get
			{
				return this._ROHS;
			}
			set
			{
				if ((this._ROHS != value))
				{
					this.SendPropertyChanging();
					this._ROHS = value;
					this.SendPropertyChanged("ROHS");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_NeedVendor", DbType="NVarChar(40)")]
		public string NeedVendor
		{
			get
			{
				return this._NeedVendor;
			}
			set
			{
				if ((this._NeedVendor != value))
				{
					this.SendPropertyChanging();
					this._NeedVendor = value;
					this.SendPropertyChanged("NeedVendor");
				}
			}
		}
		
		/// <summary>
		/// Nullable int, so NULL in the column comes back as a null value rather than zero.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_INVShelfLife", DbType="Int")]
		public System.Nullable<int> INVShelfLife
		{
			get
			{
				return this._INVShelfLife;
			}
			set
			{
				if ((this._INVShelfLife != value))
				{
					this.SendPropertyChanging();
					this._INVShelfLife = value;
					this.SendPropertyChanged("INVShelfLife");
				}
			}
		}

        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_INVCARTONQTY", DbType="Int")]
		public System.Nullable<int> INVCARTONQTY
		{
			get
			{
				return this._INVCARTONQTY;
			}
			set
			{
				if ((this._INVCARTONQTY != value))
				{
					this.SendPropertyChanging();
					this._INVCARTONQTY = value;
					this.SendPropertyChanged("INVCARTONQTY");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_ITEMBURNINQTY", DbType="Int")]
		public System.Nullable<int> ITEMBURNINQTY
		{
			get
			{
				return this._ITEMBURNINQTY;
			}
			set
			{
				if ((this._ITEMBURNINQTY != value))
				{
					this.SendPropertyChanging();
					this._ITEMBURNINQTY = value;
					this.SendPropertyChanged("ITEMBURNINQTY");
				}
			}
		}
		
		/// <summary>
		/// Decimal(18,0) keeps no fractional digits, so a value such as 1.5 cannot be stored
		/// exactly in this column even though the property accepts it.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_ELECTRICCURRENTMINVALUE", DbType="Decimal(18,0)")]
		public System.Nullable<decimal> ELECTRICCURRENTMINVALUE
		{
			get
			{
				return this._ELECTRICCURRENTMINVALUE;
			}
			set
			{
				if ((this._ELECTRICCURRENTMINVALUE != value))
				{
					this.SendPropertyChanging();
					this._ELECTRICCURRENTMINVALUE = value;
					this.SendPropertyChanged("ELECTRICCURRENTMINVALUE");
				}
			}
		}
		
		/// <summary>
		/// Same scale-0 Decimal(18,0) mapping as ELECTRICCURRENTMINVALUE. Nothing here checks that
		/// the maximum is at least the minimum.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_ELECTRICCURRENTMAXVALUE", DbType="Decimal(18,0)")]
		public System.Nullable<decimal> ELECTRICCURRENTMAXVALUE
		{
			get
			{
				return this._ELECTRICCURRENTMAXVALUE;
			}
			set
			{
				if ((this._ELECTRICCURRENTMAXVALUE != value))
				{
					this.SendPropertyChanging();
					this._ELECTRICCURRENTMAXVALUE = value;
					this.SendPropertyChanged("ELECTRICCURRENTMAXVALUE");
				}
			}
		}
		
		/// <summary>
		/// Int NOT NULL on a plain int property. Unlike the nullable int columns above, there is no
		/// way to express NULL.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_PCBACOUNT", DbType="Int NOT NULL")]
		public int PCBACOUNT
		{
			get
			{
				return this._PCBACOUNT;
			}
			set
			{
				if ((this._PCBACOUNT != value))
				{
					this.SendPropertyChanging();
					this._PCBACOUNT = value;
					this.SendPropertyChanged("PCBACOUNT");
				}
			}
		}
		
		/// <summary>
		/// Mapped to VarChar rather than NVarChar, so this column is non-Unicode, unlike the other
		/// string columns here.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_CHKITEMOP", DbType="VarChar(40)")]
		public string CHKITEMOP
		{
			get
			{
				return this._CHKITEMOP;
			}
			set
			{
				if ((this._CHKITEMOP != value))
				{
					this.SendPropertyChanging();
					this._CHKITEMOP = value;
					this.SendPropertyChanged("CHKITEMOP");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_ISSMT", DbType="NVarChar(40)")]
		public string ISSMT
		{
			get
			{
				return this._ISSMT;
			}
			set
			{
				if ((this._ISSMT != value))
				{
					this.SendPropertyChanging();
					this._ISSMT = value;
					this.SendPropertyChanged("ISSMT");
				}
			}
		}

        /// <summary>
        /// The widest string column in the mapping, at up to 1000 characters.
        /// </summary>
        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_INVSTD", DbType="NVarChar(1000)")]
		public string INVSTD
		{
			get
			{
				return this._INVSTD;
			}
			set
			{
				if ((this._INVSTD != value))
				{
					this.SendPropertyChanging();
					this._INVSTD = value;
					this.SendPropertyChanged("INVSTD");
				}
			}
		}

        /// <summary>
        /// Decimal(18,4) keeps four fractional digits. A value such as 0.12345 has more scale than
        /// the column can hold.
        /// </summary>
        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_fInExcess", DbType="Decimal(18,4)")]
		public System.Nullable<decimal> fInExcess
		{
			get
			{
				return this._fInExcess;
			}
			set
			{
				// Lifted comparison again: setting null over null, or 2.5000 over 2.5, raises
				// nothing, because decimal equality ignores trailing zeros.
				if ((this._fInExcess != value))
				{
					this.SendPropertyChanging();
					this._fInExcess = value;
					this.SendPropertyChanged("fInExcess");
				}
			}
		}

        /// <summary>
        /// Shared by every setter and called before the field changes. Being protected virtual, a
        /// subclass can override it to add behaviour before the change is made.
        /// </summary>
        protected virtual void SendPropertyChanging()
        {
            // With no subscribers the event is null, and this check skips the call instead of
            // invoking a null delegate.
            if ((this.PropertyChanging != null))
            {
                // Passes the shared empty-name arguments, so every pending change looks the same
                // to a PropertyChanging handler whatever property is being set.
                this.PropertyChanging(this, emptyChangingEventArgs);
            }
        }
        
        /// <summary>
        /// Called by each setter with the property's own name after the field has been written.
        /// </summary>
        protected virtual void SendPropertyChanged(String propertyName)
        {
            if ((this.PropertyChanged != null))
            {
                // Unlike SendPropertyChanging, this creates fresh arguments on each call, because
                // each one carries the specific property name a binding needs.
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
	}
}
