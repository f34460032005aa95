/*
 * Maps each row of the dbo.ICSITEM2ROUTE table onto one object for LINQ to SQL, identified by the
 * pair ITEMID and ROUTEID. Every mapped property follows the same path. The setter compares the
 * new value with its private field, and only when they differ does it raise PropertyChanging,
 * store the value, then raise PropertyChanged with the property's name. When rows are loaded, LINQ
 * to SQL writes straight into the fields named by Storage, so loading raises no events. No
 * association is declared, so ROUTEID and the code columns link to other tables only through
 * queries that match their values explicitly.
 */
using System;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using System.Data;
using System.Linq.Expressions;
using System.ComponentModel;

namespace BrilaTro.Entity
{
	[global::System.Data.Linq.Mapping.TableAttribute(Name="dbo.ICSITEM2ROUTE")]
	public class ICSITEM2ROUTE : INotifyPropertyChanging, INotifyPropertyChanged
	{
		private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);

		/// <summary>
		/// DateTime is a value type, so a new object holds DateTime's default here until MTIME is
		/// set. That default lies below the range of the SQL datetime column, so MTIME must be
		/// assigned before the row is inserted.
		/// </summary>
		private System.DateTime _MTIME;
		private string _ITEMID;
		private string _ROUTEID;
		private string _ITEMCODE;
		private string _ROUTECODE;
		private string _ISREF;
		private string _MUSER;
		private string _MUSERName;
		private string _WorkPoint;
		private string _EATTRIBUTE1;
		private string _Status;

		public ICSITEM2ROUTE()
		{
		}

		/// <summary>
		/// ITEMID together with ROUTEID forms the primary key that LINQ to SQL uses as the object's
		/// identity, so two rows may share either value but not both. Changing a key member on an
		/// object already tracked by a DataContext is rejected when changes are submitted. Without
		/// a Name, each property binds to the column of its own name, so renaming a property
		/// changes its column.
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
				// String != compares characters, not references, so assigning an equal string
				// raises no events and leaves the object unchanged for the change tracker.
				if ((this._ITEMID != value))
				{
					// Raised before the field is overwritten, so the change tracker can capture
					// the old values first.
					this.SendPropertyChanging();
					this._ITEMID = value;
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

		/// <summary>
		/// The setter accepts null and any length; the VarChar(2) limit and NOT NULL are enforced
		/// only by the database when the row is written.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_ISREF", DbType="VarChar(2) NOT NULL", CanBeNull=false)]
		public string ISREF
		{
			get
			{
				return this._ISREF;
			}
			set
			{
				if ((this._ISREF != value))
				{
					this.SendPropertyChanging();
					this._ISREF = value;
					this.SendPropertyChanged("ISREF");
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

		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Status", DbType="NVarChar(40)")]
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

		public event PropertyChangingEventHandler PropertyChanging;

		public event PropertyChangedEventHandler PropertyChanged;

		protected virtual void SendPropertyChanging()
		{
			// With no subscriber, for example an object never attached to a DataContext, the
			// setter only stores the value.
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
