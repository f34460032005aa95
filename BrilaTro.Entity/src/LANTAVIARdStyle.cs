/*
 * Maps one row of the dbo.LANTAVIARdStyle table to an object for LINQ to SQL, keyed by an identity
 * column the database generates. Each setter compares the new value with the field, raises
 * PropertyChanging, assigns, then raises PropertyChanged with the property's name, so a
 * DataContext can track edits. Equal values raise nothing.
 */
namespace BrilaTro.Entity
{
	using System.Data.Linq;
	using System.Data.Linq.Mapping;
	using System.Data;
	using System.Linq.Expressions;
	using System.ComponentModel;
	using System;

	[Table(Name="dbo.LANTAVIARdStyle")]
	public class LANTAVIARdStyle : INotifyPropertyChanging, INotifyPropertyChanged
	{
		
		/// <summary>
		/// Shared across all instances and reused for every changing event, so the event never
		/// names the property.
		/// </summary>
		private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);
		
		private int _ID;
		
		private string _cRdCode;
		
		private string _cRdName;
		
		private int _iRdGrade;
		
		private int _bRdFlag;
		
		private bool _bRdEnd;
		
		private string _WorkPoint;
		
		private string _MUSER;
		
		private string _MUSERName;
		
		private System.DateTime _MTIME;
		
		private string _EATTRIBUTE1;
		
		public LANTAVIARdStyle()
		{
		}
		
		/// <summary>
		/// ID is an identity column: the database assigns it on insert, and AutoSync.OnInsert
		/// copies the generated value back into _ID after SubmitChanges. A new object holds 0 until
		/// then.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_ID", AutoSync=AutoSync.OnInsert, DbType="Int NOT NULL IDENTITY", IsPrimaryKey=true, IsDbGenerated=true)]
		public int ID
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
		
		/// <summary>
		/// Required text, up to 50 characters; the setter itself accepts null and any length,
		/// leaving both limits to the database.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_cRdCode", DbType="NVarChar(50) NOT NULL", CanBeNull=false)]
		public string cRdCode
		{
			get
			{
				return this._cRdCode;
			}
			set
			{
				if ((this._cRdCode != value))
				{
					this.SendPropertyChanging();
					this._cRdCode = value;
					this.SendPropertyChanged("cRdCode");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_cRdName", DbType="NVarChar(100) NOT NULL", CanBeNull=false)]
		public string cRdName
		{
			get
			{
				return this._cRdName;
			}
			set
			{
				if ((this._cRdName != value))
				{
					this.SendPropertyChanging();
					this._cRdName = value;
					this.SendPropertyChanged("cRdName");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_iRdGrade", DbType="Int NOT NULL")]
		public int iRdGrade
		{
			get
			{
				return this._iRdGrade;
			}
			set
			{
				if ((this._iRdGrade != value))
				{
					this.SendPropertyChanging();
					this._iRdGrade = value;
					this.SendPropertyChanged("iRdGrade");
				}
			}
		}
		
		/// <summary>
		/// Stored as Int rather than Bit, unlike bRdEnd, so any integer is accepted, not just 0 and
		/// 1.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_bRdFlag", DbType="Int NOT NULL")]
		public int bRdFlag
		{
			get
			{
				return this._bRdFlag;
			}
			set
			{
				if ((this._bRdFlag != value))
				{
					this.SendPropertyChanging();
					this._bRdFlag = value;
					this.SendPropertyChanged("bRdFlag");
				}
			}
		}
		
		/// <summary>
		/// Mapped to a SQL bit, so it holds only true or false.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_bRdEnd", DbType="Bit NOT NULL")]
		public bool bRdEnd
		{
			get
			{
				return this._bRdEnd;
			}
			set
			{
				if ((this._bRdEnd != value))
				{
					this.SendPropertyChanging();
					this._bRdEnd = value;
					this.SendPropertyChanged("bRdEnd");
				}
			}
		}
		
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
		/// Nullable here, unlike MUSER and unlike MUSERName in ICSITEMROUTE2OP, so null is written
		/// as NULL.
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
		/// Defaults to DateTime.MinValue, which SQL Server datetime cannot hold, so MTIME needs a
		/// real time before insert.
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
		
		public event PropertyChangingEventHandler PropertyChanging;
		
		public event PropertyChangedEventHandler PropertyChanged;
		
		/// <summary>
		/// The null check lets setters run with no subscriber; virtual lets a subclass intercept
		/// the notification.
		/// </summary>
		protected virtual void SendPropertyChanging()
		{
			if ((this.PropertyChanging != null))
			{
				this.PropertyChanging(this, emptyChangingEventArgs);
			}
		}
		
		/// <summary>
		/// A new args object per call carries the changed property's name to listeners.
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
