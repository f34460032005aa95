/*
 * Maps a row of dbo.ICSMOBOM to an object that a LINQ to SQL DataContext can load, track and save,
 * with one property per column. Each setter ignores a value equal to the current one. Otherwise it
 * calls its OnXChanging hook, raises PropertyChanging, writes the backing field, raises
 * PropertyChanged and calls its OnXChanged hook. PropertyChanging is what lets the DataContext
 * copy the original values before the first edit, so changes written straight to the fields bypass
 * that tracking. MOBITEMECN is the only key column, and nullability and lengths come from each
 * DbType.
 */
using System;
using System.Data;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using System.ComponentModel;
namespace BrilaTro.Entity
{
	[global::System.Data.Linq.Mapping.TableAttribute(Name="dbo.ICSMOBOM")]
	public partial class ICSMOBOM : INotifyPropertyChanging, INotifyPropertyChanged
	{
		/// <summary>
		/// One static args object is reused for every PropertyChanging raised by any instance, so
		/// it is identical whichever column is being edited.
		/// </summary>
		private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);
		private string _MOCODE;
		
		private string _ITEMCODE;
		
		private int _SEQ;
		
		private string _MOBITEMCODE;
		
		private string _MOBITEMECN;
		
		private string _MOBITEMNAME;
		
		private string _MOBITEMDESC;
		
		private string _MOBITEMSTATUS;
		
		private string _MOBITEMLOCATION;
		
		private System.DateTime _MOBITEMEFFTIME;
		
		private System.DateTime _MOBITEMINVTIME;
		
		private System.Nullable<decimal> _MOBITEMQTY;
		
		private string _MOBSITEMCODE;
		
		private string _MOBITEMVER;
		
		private string _MOBITEMCONTYPE;
		
		private string _MUSER;
		
		private string _MUSERName;
		
		private System.DateTime _MTIME;
		
		private string _WorkPoint;
		
		private string _EATTRIBUTE1;
		
		private string _MOBOMITEMUOM;
		
		private string _OPCODE;
		
		private string _MOBOM;
		
		private string _MOBOMLINE;
		
		private string _MOFAC;
		
		private string _MORESOURCE;
		
    #region 可扩展性方法定义
    /// <summary>
    /// These are optional hooks, and a partial method nobody implements is removed along with its
    /// calls. If they are implemented, LINQ to SQL invokes OnLoaded once an object has been filled
    /// from query results, and OnValidate for each pending change during SubmitChanges.
    /// </summary>
    partial void OnLoaded();
    partial void OnValidate(System.Data.Linq.ChangeAction action);
    partial void OnCreated();
    partial void OnMOCODEChanging(string value);
    partial void OnMOCODEChanged();
    partial void OnITEMCODEChanging(string value);
    partial void OnITEMCODEChanged();
    partial void OnSEQChanging(int value);
    partial void OnSEQChanged();
    partial void OnMOBITEMCODEChanging(string value);
    partial void OnMOBITEMCODEChanged();
    partial void OnMOBITEMECNChanging(string value);
    partial void OnMOBITEMECNChanged();
    partial void OnMOBITEMNAMEChanging(string value);
    partial void OnMOBITEMNAMEChanged();
    partial void OnMOBITEMDESCChanging(string value);
    partial void OnMOBITEMDESCChanged();
    partial void OnMOBITEMSTATUSChanging(string value);
    partial void OnMOBITEMSTATUSChanged();
    partial void OnMOBITEMLOCATIONChanging(string value);
    partial void OnMOBITEMLOCATIONChanged();
    partial void OnMOBITEMEFFTIMEChanging(System.DateTime value);
    partial void OnMOBITEMEFFTIMEChanged();
    partial void OnMOBITEMINVTIMEChanging(System.DateTime value);
    partial void OnMOBITEMINVTIMEChanged();
    partial void OnMOBITEMQTYChanging(System.Nullable<decimal> value);
    partial void OnMOBITEMQTYChanged();
    partial void OnMOBSITEMCODEChanging(string value);
    partial void OnMOBSITEMCODEChanged();
    partial void OnMOBITEMVERChanging(string value);
    partial void OnMOBITEMVERChanged();
    partial void OnMOBITEMCONTYPEChanging(string value);
    partial void OnMOBITEMCONTYPEChanged();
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
    partial void OnMOBOMITEMUOMChanging(string value);
    partial void OnMOBOMITEMUOMChanged();
    partial void OnOPCODEChanging(string value);
    partial void OnOPCODEChanged();
    partial void OnMOBOMChanging(string value);
    partial void OnMOBOMChanged();
    partial void OnMOBOMLINEChanging(string value);
    partial void OnMOBOMLINEChanged();
    partial void OnMOFACChanging(string value);
    partial void OnMOFACChanged();
    partial void OnMORESOURCEChanging(string value);
    partial void OnMORESOURCEChanged();
    #endregion
		/// <summary>
		/// Only the OnCreated hook runs here. String fields start null, SEQ starts at 0, the dates
		/// start at their default and MOBITEMQTY has no value; no notifications fire.
		/// </summary>
		public ICSMOBOM()
		{
			OnCreated();
		}
		
		/// <summary>
		/// The setter still accepts null, but the NOT NULL column makes the database reject the row
		/// on submit; values longer than 40 characters do not fit.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_MOCODE", DbType="NVarChar(40) NOT NULL", CanBeNull=false)]
		public string MOCODE
		{
			get
			{
				return this._MOCODE;
			}
			set
			{
				// The early return keeps a same-value assignment silent, so the DataContext does
				// not treat the row as modified. String != compares text ordinally, so "A1" and
				// "a1" count as different.
				if ((this._MOCODE != value))
				{
					// The hook and PropertyChanging come before the write, so anything listening,
					// the change tracker included, still reads the old MOCODE; the Changed pair
					// follows the write.
					this.OnMOCODEChanging(value);
					this.SendPropertyChanging();
					this._MOCODE = value;
					this.SendPropertyChanged("MOCODE");
					this.OnMOCODEChanged();
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_ITEMCODE", DbType="NVarChar(40) NOT NULL", CanBeNull=false)]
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
		/// A new object holds 0 here, and 0 satisfies the NOT NULL column, so an unset SEQ is saved
		/// as 0.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_SEQ", DbType="Int NOT NULL")]
		public int SEQ
		{
			get
			{
				return this._SEQ;
			}
			set
			{
				if ((this._SEQ != value))
				{
					this.OnSEQChanging(value);
					this.SendPropertyChanging();
					this._SEQ = value;
					this.SendPropertyChanged("SEQ");
					this.OnSEQChanged();
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_MOBITEMCODE", DbType="NVarChar(40) NOT NULL", CanBeNull=false)]
		public string MOBITEMCODE
		{
			get
			{
				return this._MOBITEMCODE;
			}
			set
			{
				if ((this._MOBITEMCODE != value))
				{
					this.OnMOBITEMCODEChanging(value);
					this.SendPropertyChanging();
					this._MOBITEMCODE = value;
					this.SendPropertyChanged("MOBITEMCODE");
					this.OnMOBITEMCODEChanged();
				}
			}
		}
		
		/// <summary>
		/// This is the only column marked IsPrimaryKey, so LINQ to SQL identifies a row by this
		/// value alone. It matches query results to cached objects by it and puts it in the WHERE
		/// clause of updates and deletes. Changing it on an object already tracked by a DataContext
		/// makes SubmitChanges throw, so set it before inserting or attaching.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_MOBITEMECN", DbType="NVarChar(40) NOT NULL", CanBeNull=false, IsPrimaryKey=true)]
		public string MOBITEMECN
		{
			get
			{
				return this._MOBITEMECN;
			}
			set
			{
				if ((this._MOBITEMECN != value))
				{
					this.OnMOBITEMECNChanging(value);
					this.SendPropertyChanging();
					this._MOBITEMECN = value;
					this.SendPropertyChanged("MOBITEMECN");
					this.OnMOBITEMECNChanged();
				}
			}
		}
		
		/// <summary>
		/// The DbType has no NOT NULL, so a null string is saved as SQL NULL; the same goes for the
		/// other columns declared without NOT NULL.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_MOBITEMNAME", DbType="NVarChar(200)")]
		public string MOBITEMNAME
		{
			get
			{
				return this._MOBITEMNAME;
			}
			set
			{
				if ((this._MOBITEMNAME != value))
				{
					this.OnMOBITEMNAMEChanging(value);
					this.SendPropertyChanging();
					this._MOBITEMNAME = value;
					this.SendPropertyChanged("MOBITEMNAME");
					this.OnMOBITEMNAMEChanged();
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_MOBITEMDESC", DbType="NVarChar(200)")]
		public string MOBITEMDESC
		{
			get
			{
				return this._MOBITEMDESC;
			}
			set
			{
				if ((this._MOBITEMDESC != value))
				{
					this.OnMOBITEMDESCChanging(value);
					this.SendPropertyChanging();
					this._MOBITEMDESC = value;
					this.SendPropertyChanged("MOBITEMDESC");
					this.OnMOBITEMDESCChanged();
				}
			}
		}
		
		/// <summary>
		/// NVarChar(1) holds a single character, so a longer status string cannot be stored.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_MOBITEMSTATUS", DbType="NVarChar(1) NOT NULL", CanBeNull=false)]
		public string MOBITEMSTATUS
		{
			get
			{
				return this._MOBITEMSTATUS;
			}
			set
			{
				if ((this._MOBITEMSTATUS != value))
				{
					this.OnMOBITEMSTATUSChanging(value);
					this.SendPropertyChanging();
					this._MOBITEMSTATUS = value;
					this.SendPropertyChanged("MOBITEMSTATUS");
					this.OnMOBITEMSTATUSChanged();
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_MOBITEMLOCATION", DbType="NVarChar(100)")]
		public string MOBITEMLOCATION
		{
			get
			{
				return this._MOBITEMLOCATION;
			}
			set
			{
				if ((this._MOBITEMLOCATION != value))
				{
					this.OnMOBITEMLOCATIONChanging(value);
					this.SendPropertyChanging();
					this._MOBITEMLOCATION = value;
					this.SendPropertyChanged("MOBITEMLOCATION");
					this.OnMOBITEMLOCATIONChanged();
				}
			}
		}
		
		/// <summary>
		/// A default DateTime lies below the SQL datetime range, so this property, MOBITEMINVTIME
		/// and MTIME all need real values before an insert.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_MOBITEMEFFTIME", DbType="DateTime NOT NULL")]
		public System.DateTime MOBITEMEFFTIME
		{
			get
			{
				return this._MOBITEMEFFTIME;
			}
			set
			{
				if ((this._MOBITEMEFFTIME != value))
				{
					this.OnMOBITEMEFFTIMEChanging(value);
					this.SendPropertyChanging();
					this._MOBITEMEFFTIME = value;
					this.SendPropertyChanged("MOBITEMEFFTIME");
					this.OnMOBITEMEFFTIMEChanged();
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_MOBITEMINVTIME", DbType="DateTime NOT NULL")]
		public System.DateTime MOBITEMINVTIME
		{
			get
			{
				return this._MOBITEMINVTIME;
			}
			set
			{
				if ((this._MOBITEMINVTIME != value))
				{
					this.OnMOBITEMINVTIMEChanging(value);
					this.SendPropertyChanging();
					this._MOBITEMINVTIME = value;
					this.SendPropertyChanged("MOBITEMINVTIME");
					this.OnMOBITEMINVTIMEChanged();
				}
			}
		}
		
		/// <summary>
		/// Decimal(18,6) allows six digits after the point and twelve before it: 123456789012.5
		/// fits, but 1000000000000 does not. A null value is stored as SQL NULL.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_MOBITEMQTY", DbType="Decimal(18,6)")]
		public System.Nullable<decimal> MOBITEMQTY
		{
			get
			{
				return this._MOBITEMQTY;
			}
			set
			{
				// This is the lifted != on Nullable<decimal>. Going from null to 0 counts as a
				// change, and null to null does not. Going from 2.5 to 2.50 does not count either,
				// because decimal equality ignores trailing zeros, so the stored value keeps its
				// old scale.
				if ((this._MOBITEMQTY != value))
				{
					this.OnMOBITEMQTYChanging(value);
					this.SendPropertyChanging();
					this._MOBITEMQTY = value;
					this.SendPropertyChanged("MOBITEMQTY");
					this.OnMOBITEMQTYChanged();
				}
			}
		}
		
		/// <summary>
		/// This column holds up to 40 characters and, unlike MOBITEMCODE, is nullable, so the
		/// database accepts null here.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_MOBSITEMCODE", DbType="NVarChar(40)")]
		public string MOBSITEMCODE
		{
			get
			{
				return this._MOBSITEMCODE;
			}
			set
			{
				if ((this._MOBSITEMCODE != value))
				{
					this.OnMOBSITEMCODEChanging(value);
					this.SendPropertyChanging();
					this._MOBSITEMCODE = value;
					this.SendPropertyChanged("MOBSITEMCODE");
					this.OnMOBSITEMCODEChanged();
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_MOBITEMVER", DbType="NVarChar(40)")]
		public string MOBITEMVER
		{
			get
			{
				return this._MOBITEMVER;
			}
			set
			{
				if ((this._MOBITEMVER != value))
				{
					this.OnMOBITEMVERChanging(value);
					this.SendPropertyChanging();
					this._MOBITEMVER = value;
					this.SendPropertyChanged("MOBITEMVER");
					this.OnMOBITEMVERChanged();
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_MOBITEMCONTYPE", DbType="NVarChar(40)")]
		public string MOBITEMCONTYPE
		{
			get
			{
				return this._MOBITEMCONTYPE;
			}
			set
			{
				if ((this._MOBITEMCONTYPE != value))
				{
					this.OnMOBITEMCONTYPEChanging(value);
					this.SendPropertyChanging();
					this._MOBITEMCONTYPE = value;
					this.SendPropertyChanged("MOBITEMCONTYPE");
					this.OnMOBITEMCONTYPEChanged();
				}
			}
		}
		
		/// <summary>
		/// MUSER and MUSERName are both NOT NULL, so each needs a value before the row is inserted
		/// or updated.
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
		/// This column is capped at 20 characters, half the width of the 40-character code columns.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_MOBOMITEMUOM", DbType="NVarChar(20)")]
		public string MOBOMITEMUOM
		{
			get
			{
				return this._MOBOMITEMUOM;
			}
			set
			{
				if ((this._MOBOMITEMUOM != value))
				{
					this.OnMOBOMITEMUOMChanging(value);
					this.SendPropertyChanging();
					this._MOBOMITEMUOM = value;
					this.SendPropertyChanged("MOBOMITEMUOM");
					this.OnMOBOMITEMUOMChanged();
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_OPCODE", DbType="NVarChar(40)")]
		public string OPCODE
		{
			get
			{
				return this._OPCODE;
			}
			set
			{
				if ((this._OPCODE != value))
				{
					this.OnOPCODEChanging(value);
					this.SendPropertyChanging();
					this._OPCODE = value;
					this.SendPropertyChanged("OPCODE");
					this.OnOPCODEChanged();
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_MOBOM", DbType="NVarChar(40)")]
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
					this.OnMOBOMChanging(value);
					this.SendPropertyChanging();
					this._MOBOM = value;
					this.SendPropertyChanged("MOBOM");
					this.OnMOBOMChanged();
				}
			}
		}
		
		/// <summary>
		/// Unlike MOBOM above it, MOBOMLINE is NOT NULL, so a null here is rejected on submit.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_MOBOMLINE", DbType="NVarChar(40) NOT NULL", CanBeNull=false)]
		public string MOBOMLINE
		{
			get
			{
				return this._MOBOMLINE;
			}
			set
			{
				if ((this._MOBOMLINE != value))
				{
					this.OnMOBOMLINEChanging(value);
					this.SendPropertyChanging();
					this._MOBOMLINE = value;
					this.SendPropertyChanged("MOBOMLINE");
					this.OnMOBOMLINEChanged();
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_MOFAC", DbType="NVarChar(40)")]
		public string MOFAC
		{
			get
			{
				return this._MOFAC;
			}
			set
			{
				if ((this._MOFAC != value))
				{
					this.OnMOFACChanging(value);
					this.SendPropertyChanging();
					this._MOFAC = value;
					this.SendPropertyChanged("MOFAC");
					this.OnMOFACChanged();
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_MORESOURCE", DbType="NVarChar(40)")]
		public string MORESOURCE
		{
			get
			{
				return this._MORESOURCE;
			}
			set
			{
				if ((this._MORESOURCE != value))
				{
					this.OnMORESOURCEChanging(value);
					this.SendPropertyChanging();
					this._MORESOURCE = value;
					this.SendPropertyChanged("MORESOURCE");
					this.OnMORESOURCEChanged();
				}
			}
		}

		public event PropertyChangingEventHandler PropertyChanging;

		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Raises PropertyChanging with the shared args, and only when a handler is attached. It is
		/// virtual, so a subclass can alter or add to the notification.
		/// </summary>
		protected virtual void SendPropertyChanging()
		{
			if ((this.PropertyChanging != null))
			{
				this.PropertyChanging(this, emptyChangingEventArgs);
			}
		}

		/// <summary>
		/// Allocates new args carrying the property name for each change, so PropertyChanged
		/// listeners can tell which value changed.
		/// </summary>
		protected virtual void SendPropertyChanged(String propertyName)
		{
			if ((this.PropertyChanged != null))
			{
				this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}
	}
}
#pragma warning restore 1591
