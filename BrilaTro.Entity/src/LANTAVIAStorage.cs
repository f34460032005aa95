/*
 * Maps one row of dbo.LANTAVIAStorage to an object and reports each edit so a LINQ to SQL context
 * can track it. Each property setter compares the new value with the stored field and, only when
 * they differ, raises PropertyChanging before assigning and PropertyChanged after. That order lets
 * a change tracker take the original value before it is overwritten and then mark the object
 * modified. Serial is the primary key, so it identifies the object within a context and selects
 * the row when updates are written.
 */
namespace BrilaTro.Entity
{
	using System.Data.Linq;
	using System.Data.Linq.Mapping;
	using System.Data;
	using System.Linq.Expressions;
	using System.ComponentModel;
	using System;

	[global::System.Data.Linq.Mapping.TableAttribute(Name="dbo.LANTAVIAStorage")]
	public class LANTAVIAStorage : INotifyPropertyChanging, INotifyPropertyChanged
	{
		/// <summary>
		/// A single shared instance is reused for every Changing event, so no allocation happens
		/// per set; listeners cannot learn which property is changing from it.
		/// </summary>
		private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);
		
		private string _Serial;
		
		private string _StorageCode;
		
		private string _StorageName;
		
		private string _MUSER;
		
		private string _MUSERName;
		
		private System.DateTime _MTIME;
		
		private string _EATTRIBUTE1;
		
		private string _WorkPoint;
		
		public event PropertyChangingEventHandler PropertyChanging;
		
		public event PropertyChangedEventHandler PropertyChanged;
		
		public LANTAVIAStorage()
		{
		}

        /// <summary>
        /// As primary key, Serial should not be changed on an object already attached to a context,
        /// since the context tracks identity by it.
        /// </summary>
        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Serial", DbType="NVarChar(50) NOT NULL", CanBeNull=false, IsPrimaryKey=true)]
		public string Serial
		{
			get
			{
				return this._Serial;
			}
			set
			{
				// String != compares contents, so assigning an equal value raises no events and
				// the object is not marked modified.
				if ((this._Serial != value))
				{
					this.SendPropertyChanging();
					this._Serial = value;
					this.SendPropertyChanged("Serial");
				}
			}
		}

		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_StorageCode", DbType="NVarChar(50) NOT NULL", CanBeNull=false)]
		public string StorageCode
		{
			get
			{
				return this._StorageCode;
			}
			set
			{
				if ((this._StorageCode != value))
				{
					this.SendPropertyChanging();
					this._StorageCode = value;
					this.SendPropertyChanged("StorageCode");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_StorageName", DbType="NVarChar(100) NOT NULL", CanBeNull=false)]
		public string StorageName
		{
			get
			{
				return this._StorageName;
			}
			set
			{
				if ((this._StorageName != value))
				{
					this.SendPropertyChanging();
					this._StorageName = value;
					this.SendPropertyChanged("StorageName");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_MUSER", DbType="NVarChar(50) NOT NULL", CanBeNull=false)]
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
		
		/// <summary>
		/// Nullable in the database, unlike the NOT NULL columns above, so null is a valid value to
		/// store here.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_MUSERName", DbType="NVarChar(50)")]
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
		/// DateTime is a value type, so an unset object holds DateTime.MinValue, which falls below
		/// the SQL DateTime range and fails on insert.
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
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_EATTRIBUTE1", DbType="NVarChar(50)")]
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
		/// Declared as VarChar, not NVarChar like the other text columns, so characters outside the
		/// database code page may not round-trip.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_WorkPoint", DbType="VarChar(50) NOT NULL", CanBeNull=false)]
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
		/// Virtual so a subclass can hook edits; overriding without calling base stops the tracker
		/// from seeing the original values.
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
				// A new args object is created per call because each one carries the name of the
				// property that changed.
				this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}
	}
	#pragma warning restore 1591
}
