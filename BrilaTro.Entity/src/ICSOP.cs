/*
 * Maps a row of dbo.ICSOP, keyed by a string ID, to an object that a LINQ to SQL DataContext can
 * query, track and submit. Each property setter skips an unchanged value. Otherwise it runs its
 * Changing hook, raises PropertyChanging, stores the field, raises PropertyChanged and runs its
 * Changed hook. The first PropertyChanging on a tracked object is where the DataContext saves the
 * original values, so edits should go through the properties. Five of the text columns use VarChar
 * and the other five NVarChar.
 */
using System;
using System.Data;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using System.ComponentModel;
namespace BrilaTro.Entity
{
	[global::System.Data.Linq.Mapping.TableAttribute(Name="dbo.ICSOP")]
	public partial class ICSOP : INotifyPropertyChanging, INotifyPropertyChanged
	{
		/// <summary>
		/// A single static args object serves every PropertyChanging notification, so it is the
		/// same whichever property is changing.
		/// </summary>
		private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);
		private string _ID;
		
		private string _OPCODE;
		
		private string _OPDESC;
		
		private string _OPCOLLECTION;
		
		private string _OPCONTROL;
		
		private string _MUSER;
		
		private string _MUSERName;
		
		private System.DateTime _MTIME;
		
		private string _WorkPoint;
		
		private string _EATTRIBUTE1;
		
		private string _OPNAME;
		
    #region 可扩展性方法定义
    /// <summary>
    /// When implemented, LINQ to SQL calls OnLoaded after filling an object from a query and
    /// OnValidate during SubmitChanges. Unimplemented ones are dropped along with their calls.
    /// </summary>
    partial void OnLoaded();
    partial void OnValidate(System.Data.Linq.ChangeAction action);
    partial void OnCreated();
    partial void OnIDChanging(string value);
    partial void OnIDChanged();
    partial void OnOPCODEChanging(string value);
    partial void OnOPCODEChanged();
    partial void OnOPDESCChanging(string value);
    partial void OnOPDESCChanged();
    partial void OnOPCOLLECTIONChanging(string value);
    partial void OnOPCOLLECTIONChanged();
    partial void OnOPCONTROLChanging(string value);
    partial void OnOPCONTROLChanged();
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
    partial void OnOPNAMEChanging(string value);
    partial void OnOPNAMEChanged();
    #endregion
		/// <summary>
		/// Only the OnCreated hook runs here. ID and the other strings start null, and MTIME starts
		/// at its default, which must be replaced before an insert because it lies below the SQL
		/// datetime range.
		/// </summary>
		public ICSOP()
		{
			OnCreated();
		}
		
		/// <summary>
		/// ID is a key supplied by the client, not generated by the database, so it must be set
		/// before insert. A DataContext keys its identity cache on it and uses it to find the row
		/// on update or delete. Changing it on a tracked object makes SubmitChanges throw.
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
				// Equal strings return early without events, so setting the same ID again is a
				// no-op. The comparison is ordinal, so "op1" and "OP1" differ.
				if ((this._ID != value))
				{
					// The hook and PropertyChanging run before the field changes, so listeners
					// still see the old ID; the Changed pair runs after.
					this.OnIDChanging(value);
					this.SendPropertyChanging();
					this._ID = value;
					this.SendPropertyChanged("ID");
					this.OnIDChanged();
				}
			}
		}
		
		/// <summary>
		/// VarChar stores non-Unicode text, so characters outside the database code page may not
		/// survive in this column, unlike in NVarChar columns such as MUSER.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_OPCODE", DbType="VarChar(40) NOT NULL", CanBeNull=false)]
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
		
		/// <summary>
		/// This column is nullable and holds up to 100 characters, so a missing description is
		/// stored as SQL NULL.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_OPDESC", DbType="VarChar(100)")]
		public string OPDESC
		{
			get
			{
				return this._OPDESC;
			}
			set
			{
				if ((this._OPDESC != value))
				{
					this.OnOPDESCChanging(value);
					this.SendPropertyChanging();
					this._OPDESC = value;
					this.SendPropertyChanged("OPDESC");
					this.OnOPDESCChanged();
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_OPCOLLECTION", DbType="VarChar(40) NOT NULL", CanBeNull=false)]
		public string OPCOLLECTION
		{
			get
			{
				return this._OPCOLLECTION;
			}
			set
			{
				if ((this._OPCOLLECTION != value))
				{
					this.OnOPCOLLECTIONChanging(value);
					this.SendPropertyChanging();
					this._OPCOLLECTION = value;
					this.SendPropertyChanged("OPCOLLECTION");
					this.OnOPCOLLECTIONChanged();
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_OPCONTROL", DbType="VarChar(40) NOT NULL", CanBeNull=false)]
		public string OPCONTROL
		{
			get
			{
				return this._OPCONTROL;
			}
			set
			{
				if ((this._OPCONTROL != value))
				{
					this.OnOPCONTROLChanging(value);
					this.SendPropertyChanging();
					this._OPCONTROL = value;
					this.SendPropertyChanged("OPCONTROL");
					this.OnOPCONTROLChanged();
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
		/// A DateTime left at its default cannot be stored in this NOT NULL datetime column, so
		/// MTIME must be set on every new object.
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
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_OPNAME", DbType="NVarChar(50)")]
		public string OPNAME
		{
			get
			{
				return this._OPNAME;
			}
			set
			{
				if ((this._OPNAME != value))
				{
					this.OnOPNAMEChanging(value);
					this.SendPropertyChanging();
					this._OPNAME = value;
					this.SendPropertyChanged("OPNAME");
					this.OnOPNAMEChanged();
				}
			}
		}

		public event PropertyChangingEventHandler PropertyChanging;

		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Raises PropertyChanging only when someone has subscribed. It is virtual, so a subclass
		/// can change it. SendPropertyChanged below instead builds fresh args with the property
		/// name each time.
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
				this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}
	}
}
#pragma warning restore 1591
