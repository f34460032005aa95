/*
 * Maps dbo.ICSROUTE2OP rows for LINQ to SQL, keyed by the pair ROUTEID and OPID and carrying
 * ROUTECODE, OPCODE and OPSEQ beside that key. Each setter skips the update when the value equals
 * its private field. Otherwise it raises PropertyChanging, stores the value and raises
 * PropertyChanged naming the property. Rows loaded from the database are written straight into the
 * Storage fields without events. Only OPSEQ and MTIME are value types; the rest are strings whose
 * lengths and NOT NULL rules the database enforces at write time, not the setters. No association
 * is declared, so route rows are linked by matching column values in queries.
 */
using System;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using System.Data;
using System.Linq.Expressions;
using System.ComponentModel;

namespace BrilaTro.Entity
{
	[global::System.Data.Linq.Mapping.TableAttribute(Name="dbo.ICSROUTE2OP")]
	public class ICSROUTE2OP : INotifyPropertyChanging, INotifyPropertyChanged
	{
		private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);

		/// <summary>
		/// Field order differs from property order, and neither affects mapping. Each property
		/// binds to its Storage field and to the column of its own name.
		/// </summary>
		private string _ROUTECODE;
		private string _OPCODE;
		private int _OPSEQ;
		private string _OPCONTROL;
		private string _MUSER;
		private string _MUSERName;
		private System.DateTime _MTIME;
		private string _WORKPOINT;
		private string _EATTRIBUTE1;
		private string _OPMEMO;
		private string _OPLock;
		private string _MainResources;
		private string _ViceResources;
		private string _ProductionLine;
		private string _ManufacturingUnit;
		private string _Factory;
		private string _SUBProductionLine;
		private string _SUBManufacturingUnit;
		private string _DrawingNumber;
		private string _ROUTEID;
		private string _OPID;

		public ICSROUTE2OP()
		{
		}

		/// <summary>
		/// Composite key: ROUTEID with OPID identifies one row, so the same OPID can appear under
		/// several ROUTEIDs. Changing either key member on an object already tracked by a
		/// DataContext is rejected when changes are submitted, because the key is the object's
		/// identity.
		/// </summary>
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
		/// Int NOT NULL maps to a plain int, so a new object holds 0 until OPSEQ is set, and 0 is
		/// stored if it never is. Nothing in this class keeps sequence values unique or ordered
		/// within a route.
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
				// For an int the comparison is by value. Setting OPSEQ from 10 to 10 raises
				// nothing; setting it from 10 to 20 raises each event once.
				if ((this._OPSEQ != value))
				{
					this.SendPropertyChanging();
					this._OPSEQ = value;
					this.SendPropertyChanged("OPSEQ");
				}
			}
		}

		/// <summary>
		/// Required like OPCODE. Null passes the setter but is rejected by the NOT NULL column when
		/// changes are submitted.
		/// </summary>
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
		/// A fresh object holds DateTime's default here, which lies below the SQL datetime range,
		/// so MTIME must be set before insert. DateTime != compares ticks only, so a change of Kind
		/// alone raises nothing.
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

		/// <summary>
		/// This property is spelled WORKPOINT here but WorkPoint in ICSROUTE and ICSITEM2ROUTE. C#
		/// names are case-sensitive and the mapped column follows the property name, so code copied
		/// between these classes must use each class's own spelling.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_WORKPOINT", DbType="NVarChar(40) NOT NULL", CanBeNull=false)]
		public string WORKPOINT
		{
			get
			{
				return this._WORKPOINT;
			}
			set
			{
				if ((this._WORKPOINT != value))
				{
					this.SendPropertyChanging();
					this._WORKPOINT = value;
					this.SendPropertyChanged("WORKPOINT");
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

		/// <summary>
		/// From this column down, every column is a nullable NVarChar(50). Null reads and writes as
		/// SQL NULL, and strings over 50 characters are stopped only by the database.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_OPMEMO", DbType="NVarChar(50)")]
		public string OPMEMO
		{
			get
			{
				return this._OPMEMO;
			}
			set
			{
				if ((this._OPMEMO != value))
				{
					this.SendPropertyChanging();
					this._OPMEMO = value;
					this.SendPropertyChanged("OPMEMO");
				}
			}
		}

		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_OPLock", DbType="NVarChar(50)")]
		public string OPLock
		{
			get
			{
				return this._OPLock;
			}
			set
			{
				if ((this._OPLock != value))
				{
					this.SendPropertyChanging();
					this._OPLock = value;
					this.SendPropertyChanged("OPLock");
				}
			}
		}

		/// <summary>
		/// MainResources and ViceResources are independent nullable strings; this class does not
		/// require one when the other is set.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_MainResources", DbType="NVarChar(50)")]
		public string MainResources
		{
			get
			{
				return this._MainResources;
			}
			set
			{
				if ((this._MainResources != value))
				{
					this.SendPropertyChanging();
					this._MainResources = value;
					this.SendPropertyChanged("MainResources");
				}
			}
		}

		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_ViceResources", DbType="NVarChar(50)")]
		public string ViceResources
		{
			get
			{
				return this._ViceResources;
			}
			set
			{
				if ((this._ViceResources != value))
				{
					this.SendPropertyChanging();
					this._ViceResources = value;
					this.SendPropertyChanged("ViceResources");
				}
			}
		}

		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_ProductionLine", DbType="NVarChar(50)")]
		public string ProductionLine
		{
			get
			{
				return this._ProductionLine;
			}
			set
			{
				if ((this._ProductionLine != value))
				{
					this.SendPropertyChanging();
					this._ProductionLine = value;
					this.SendPropertyChanged("ProductionLine");
				}
			}
		}

		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_ManufacturingUnit", DbType="NVarChar(50)")]
		public string ManufacturingUnit
		{
			get
			{
				return this._ManufacturingUnit;
			}
			set
			{
				if ((this._ManufacturingUnit != value))
				{
					this.SendPropertyChanging();
					this._ManufacturingUnit = value;
					this.SendPropertyChanged("ManufacturingUnit");
				}
			}
		}

		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Factory", DbType="NVarChar(50)")]
		public string Factory
		{
			get
			{
				return this._Factory;
			}
			set
			{
				if ((this._Factory != value))
				{
					this.SendPropertyChanging();
					this._Factory = value;
					this.SendPropertyChanged("Factory");
				}
			}
		}

		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_SUBProductionLine", DbType="NVarChar(50)")]
		public string SUBProductionLine
		{
			get
			{
				return this._SUBProductionLine;
			}
			set
			{
				if ((this._SUBProductionLine != value))
				{
					this.SendPropertyChanging();
					this._SUBProductionLine = value;
					this.SendPropertyChanged("SUBProductionLine");
				}
			}
		}

		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_SUBManufacturingUnit", DbType="NVarChar(50)")]
		public string SUBManufacturingUnit
		{
			get
			{
				return this._SUBManufacturingUnit;
			}
			set
			{
				if ((this._SUBManufacturingUnit != value))
				{
					this.SendPropertyChanging();
					this._SUBManufacturingUnit = value;
					this.SendPropertyChanged("SUBManufacturingUnit");
				}
			}
		}

		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_DrawingNumber", DbType="NVarChar(50)")]
		public string DrawingNumber
		{
			get
			{
				return this._DrawingNumber;
			}
			set
			{
				if ((this._DrawingNumber != value))
				{
					this.SendPropertyChanging();
					this._DrawingNumber = value;
					this.SendPropertyChanged("DrawingNumber");
				}
			}
		}

		public event PropertyChangingEventHandler PropertyChanging;

		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Invoked before each field write, so listeners still see the old value in place. With no
		/// subscriber it does nothing.
		/// </summary>
		protected virtual void SendPropertyChanging()
		{
			if ((this.PropertyChanging != null))
			{
				this.PropertyChanging(this, emptyChangingEventArgs);
			}
		}

		/// <summary>
		/// Builds new PropertyChangedEventArgs on every call from the string the setter passes.
		/// That string is not checked against the class, so it must match the property name exactly
		/// for listeners that look properties up by name.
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
