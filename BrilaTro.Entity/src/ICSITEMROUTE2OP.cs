/*
 * Maps one row of the dbo.ICSITEMROUTE2OP table to an object for LINQ to SQL, with the key made of
 * ITEMID, ROUTEID and OPID together. Every property setter follows the same steps: compare the new
 * value with the stored field, raise PropertyChanging, assign, then raise PropertyChanged with the
 * property's name. A DataContext tracking the object listens to PropertyChanging to learn the
 * entity is about to change, so the order of these steps matters. Assigning a value equal to the
 * current one raises no events and leaves the entity unmodified.
 */
namespace BrilaTro.Entity
{
	using System.Data.Linq;
	using System.Data.Linq.Mapping;
	using System.Data;
	using System.Linq.Expressions;
	using System.ComponentModel;
	using System;

	[Table(Name="dbo.ICSITEMROUTE2OP")]
	public class ICSITEMROUTE2OP : INotifyPropertyChanging, INotifyPropertyChanged
	{
		
		/// <summary>
		/// One shared instance with an empty property name serves every PropertyChanging event, so
		/// listeners learn only that this object is changing, not which property is.
		/// </summary>
		private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);
		
		private string _ITEMID;
		
		private string _ROUTEID;
		
		private string _OPID;
		
		private string _ITEMCODE;
		
		private string _ROUTECODE;
		
		private string _OPCODE;
		
		private int _OPSEQ;
		
		private string _OPCONTROL;
		
		private string _OPTIONALOP;
		
		private string _IDMERGETYPE;
		
		private int _IDMERGERULE;
		
		private string _MUSER;
		
		private string _MUSERName;
		
		private System.DateTime _MTIME;
		
		private string _WorkPoint;
		
		private string _EATTRIBUTE1;
		
		public ICSITEMROUTE2OP()
		{
		}
		
		/// <summary>
		/// One of three primary key columns, so a row is identified only by ITEMID, ROUTEID and
		/// OPID together. String != compares contents, so assigning an equal but separate string
		/// raises no events.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_ITEMID", DbType="VarChar(40) NOT NULL", CanBeNull=false, IsPrimaryKey=true)]
		public string ITEMID
		{
			get
			{
				return this._ITEMID;
			}
			set
			{
				if ((this._ITEMID != value))
				{
					// Raised before the field is overwritten, so a listener can still read the old
					// value at this point; moving it after the assignment would hide the original
					// from change tracking.
					this.SendPropertyChanging();
					this._ITEMID = value;
					// The literal must match the property name exactly, or bindings listening for
					// "ITEMID" never refresh.
					this.SendPropertyChanged("ITEMID");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_ROUTEID", DbType="VarChar(40) NOT NULL", CanBeNull=false, IsPrimaryKey=true)]
		public string ROUTEID
		{
			get
			{
				return this._ROUTEID;
			}
			set
			{
				if ((this._ROUTEID != value))
				{
					this.SendPropertyChanging();
					this._ROUTEID = value;
					this.SendPropertyChanged("ROUTEID");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_OPID", DbType="VarChar(40) NOT NULL", CanBeNull=false, IsPrimaryKey=true)]
		public string OPID
		{
			get
			{
				return this._OPID;
			}
			set
			{
				if ((this._OPID != value))
				{
					this.SendPropertyChanging();
					this._OPID = value;
					this.SendPropertyChanged("OPID");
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
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_ROUTECODE", DbType="VarChar(40) NOT NULL", CanBeNull=false)]
		public string ROUTECODE
		{
			get
			{
				return this._ROUTECODE;
			}
			set
			{
				if ((this._ROUTECODE != value))
				{
					this.SendPropertyChanging();
					this._ROUTECODE = value;
					this.SendPropertyChanged("ROUTECODE");
				}
			}
		}
		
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
					this.SendPropertyChanging();
					this._OPCODE = value;
					this.SendPropertyChanged("OPCODE");
				}
			}
		}
		
		/// <summary>
		/// OPSEQ is a plain int with no nullable form, so a new instance holds 0 until it is set.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_OPSEQ", DbType="Int NOT NULL")]
		public int OPSEQ
		{
			get
			{
				return this._OPSEQ;
			}
			set
			{
				if ((this._OPSEQ != value))
				{
					this.SendPropertyChanging();
					this._OPSEQ = value;
					this.SendPropertyChanged("OPSEQ");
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
					this.SendPropertyChanging();
					this._OPCONTROL = value;
					this.SendPropertyChanged("OPCONTROL");
				}
			}
		}
		
		/// <summary>
		/// Unlike the other text columns except EATTRIBUTE1, this mapping omits CanBeNull=false, so
		/// null is stored as NULL.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_OPTIONALOP", DbType="VarChar(40)")]
		public string OPTIONALOP
		{
			get
			{
				return this._OPTIONALOP;
			}
			set
			{
				if ((this._OPTIONALOP != value))
				{
					this.SendPropertyChanging();
					this._OPTIONALOP = value;
					this.SendPropertyChanged("OPTIONALOP");
				}
			}
		}
		
		/// <summary>
		/// The setter does no null check here or on other NOT NULL columns; the CanBeNull=false and
		/// NOT NULL mapping is all that enforces them.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_IDMERGETYPE", DbType="VarChar(40) NOT NULL", CanBeNull=false)]
		public string IDMERGETYPE
		{
			get
			{
				return this._IDMERGETYPE;
			}
			set
			{
				if ((this._IDMERGETYPE != value))
				{
					this.SendPropertyChanging();
					this._IDMERGETYPE = value;
					this.SendPropertyChanged("IDMERGETYPE");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_IDMERGERULE", DbType="Int NOT NULL")]
		public int IDMERGERULE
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
		/// The user columns are NVarChar while the id and code columns are VarChar, so only these
		/// keep characters outside the database code page.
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
		
		/// <summary>
		/// A new instance holds DateTime.MinValue, which lies before the earliest value a SQL
		/// Server datetime column accepts, so MTIME has to be set before the row is inserted.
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
		
		public event PropertyChangingEventHandler PropertyChanging;
		
		public event PropertyChangedEventHandler PropertyChanged;
		
		/// <summary>
		/// The null check lets the setters run when nothing is subscribed; virtual lets a subclass
		/// intercept the notification.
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
				// Unlike the changing event, a new args object is built on each call so it can
				// carry the property name.
				this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}
	}
}
