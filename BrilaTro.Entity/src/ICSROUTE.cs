/*
 * Maps dbo.ICSROUTE rows to objects for LINQ to SQL, with ID as the only primary key column and
 * ROUTECODE stored beside it as a separate required column. Every property shares one pattern:
 * compare with the private field, raise PropertyChanging, assign, then raise PropertyChanged with
 * the property's name. Loading writes the Storage fields directly and raises nothing. Here the
 * MUSER, MUSERName and WorkPoint columns are declared VarChar, while ICSITEM2ROUTE declares them
 * NVarChar, so the DbType strings differ between the classes.
 */
using System;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using System.Data;
using System.Linq.Expressions;
using System.ComponentModel;

namespace BrilaTro.Entity
{
	[global::System.Data.Linq.Mapping.TableAttribute(Name="dbo.ICSROUTE")]
	public class ICSROUTE : INotifyPropertyChanging, INotifyPropertyChanged
	{
		/// <summary>
		/// One args object is reused for every property change on every instance, so raising
		/// PropertyChanging allocates nothing. Only PropertyChanged gets new args built for each
		/// call.
		/// </summary>
		private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);

		/// <summary>
		/// EFFDATE, IVLDATE and MTIME are value types. A fresh object holds DateTime's default in
		/// all three, which lies below the SQL datetime range, so each must be assigned before the
		/// row is inserted.
		/// </summary>
		private System.DateTime _EFFDATE;
		private System.DateTime _IVLDATE;
		private string _ENABLED;
		private string _MUSER;
		private string _MUSERName;
		private System.DateTime _MTIME;
		private string _WorkPoint;
		private string _EATTRIBUTE1;
		private string _ID;
		private string _ROUTECODE;
		private string _ROUTEDESC;
		private string _ROUTETYPE;

		public ICSROUTE()
		{
		}

		/// <summary>
		/// Single-column key. With tracking on, LINQ to SQL maps one ID to one object per
		/// DataContext, so loading the same ID twice returns the same instance.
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
				if ((this._ID != value))
				{
					this.SendPropertyChanging();
					this._ID = value;
					this.SendPropertyChanged("ID");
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

		/// <summary>
		/// Nullable and limited to 100 characters, but the setter accepts any string; the limit is
		/// checked only by the database.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_ROUTEDESC", DbType="VarChar(100)")]
		public string ROUTEDESC
		{
			get
			{
				return this._ROUTEDESC;
			}
			set
			{
				if ((this._ROUTEDESC != value))
				{
					this.SendPropertyChanging();
					this._ROUTEDESC = value;
					this.SendPropertyChanged("ROUTEDESC");
				}
			}
		}

		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_ROUTETYPE", DbType="VarChar(40) NOT NULL", CanBeNull=false)]
		public string ROUTETYPE
		{
			get
			{
				return this._ROUTETYPE;
			}
			set
			{
				if ((this._ROUTETYPE != value))
				{
					this.SendPropertyChanging();
					this._ROUTETYPE = value;
					this.SendPropertyChanged("ROUTETYPE");
				}
			}
		}

		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_EFFDATE", DbType="DateTime NOT NULL")]
		public System.DateTime EFFDATE
		{
			get
			{
				return this._EFFDATE;
			}
			set
			{
				// DateTime != compares ticks and ignores Kind. Replacing a local value with a UTC
				// value of the same ticks therefore raises no events and marks nothing as changed.
				if ((this._EFFDATE != value))
				{
					this.SendPropertyChanging();
					this._EFFDATE = value;
					this.SendPropertyChanged("EFFDATE");
				}
			}
		}

		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_IVLDATE", DbType="DateTime NOT NULL")]
		public System.DateTime IVLDATE
		{
			get
			{
				return this._IVLDATE;
			}
			set
			{
				if ((this._IVLDATE != value))
				{
					this.SendPropertyChanging();
					this._IVLDATE = value;
					this.SendPropertyChanged("IVLDATE");
				}
			}
		}

		/// <summary>
		/// A nullable string rather than a bool, and the class imposes no set of values: null or
		/// any string is stored as given, and only the database checks the four-character limit.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_ENABLED", DbType="VarChar(4)")]
		public string ENABLED
		{
			get
			{
				return this._ENABLED;
			}
			set
			{
				if ((this._ENABLED != value))
				{
					this.SendPropertyChanging();
					this._ENABLED = value;
					this.SendPropertyChanged("ENABLED");
				}
			}
		}

		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_MUSER", DbType="VarChar(40) NOT NULL", CanBeNull=false)]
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

		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_WorkPoint", DbType="VarChar(40) NOT NULL", CanBeNull=false)]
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

		public event PropertyChangingEventHandler PropertyChanging;

		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Virtual, so a subclass can change how notifications are raised. Every setter calls it
		/// before writing its field.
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
