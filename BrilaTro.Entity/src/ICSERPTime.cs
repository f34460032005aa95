/*
 * Maps a row of dbo.ICSERPTime to an object that a LINQ to SQL DataContext can query, track and
 * write back. Each property setter runs the same sequence: it returns if the value is unchanged,
 * otherwise calls the OnXChanging hook, raises PropertyChanging, stores the field, raises
 * PropertyChanged and calls the OnXChanged hook. The DataContext relies on PropertyChanging to
 * snapshot the row before its first edit, so values should be changed through the properties
 * rather than the backing fields.
 */
using System;
using System.Data;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using System.ComponentModel;
namespace BrilaTro.Entity
{
	[global::System.Data.Linq.Mapping.TableAttribute(Name="dbo.ICSERPTime")]
	public partial class ICSERPTime : INotifyPropertyChanging, INotifyPropertyChanged
	{
		/// <summary>
		/// One args object is shared by all instances and reused for every PropertyChanging
		/// notification. This avoids an allocation per edit, but the args are the same for every
		/// property, so a listener cannot tell from them which property is changing.
		/// </summary>
		private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);
		private int _ID;
		
		private string _Namespace;
		
		private string _Class;
		
		private System.DateTime _Date;
		
		private System.TimeSpan _Time;
		
		private System.DateTime _MTIME;
		
		private string _WorkPoint;
		
		private System.DateTime _DateTime;
		
    #region 可扩展性方法定义
    /// <summary>
    /// If some part of this partial class implements them, LINQ to SQL calls OnLoaded after filling
    /// an object from a query and OnValidate with the pending change during SubmitChanges.
    /// Unimplemented partial methods disappear together with every call to them.
    /// </summary>
    partial void OnLoaded();
    partial void OnValidate(System.Data.Linq.ChangeAction action);
    partial void OnCreated();
    partial void OnIDChanging(int value);
    partial void OnIDChanged();
    partial void OnNamespaceChanging(string value);
    partial void OnNamespaceChanged();
    partial void OnClassChanging(string value);
    partial void OnClassChanged();
    partial void OnDateChanging(System.DateTime value);
    partial void OnDateChanged();
    partial void OnTimeChanging(System.TimeSpan value);
    partial void OnTimeChanged();
    partial void OnMTIMEChanging(System.DateTime value);
    partial void OnMTIMEChanged();
    partial void OnWorkPointChanging(string value);
    partial void OnWorkPointChanged();
    partial void OnDateTimeChanging(System.DateTime value);
    partial void OnDateTimeChanged();
    #endregion
		public ICSERPTime()
		{
			OnCreated();
		}
		
		/// <summary>
		/// The database assigns this identity on insert. AutoSync.OnInsert makes LINQ to SQL copy
		/// the generated value back into _ID afterwards, so a new object reads 0 until
		/// SubmitChanges has run.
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
				// Returning early on an equal value means reassigning the current ID raises no
				// events and leaves the row unmodified for the tracker.
				if ((this._ID != value))
				{
					// The hook and event run before the write, so listeners, including the change
					// tracker, still see the old value; the Changed pair runs after the new value
					// is in place.
					this.OnIDChanging(value);
					this.SendPropertyChanging();
					this._ID = value;
					this.SendPropertyChanged("ID");
					this.OnIDChanged();
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Namespace", DbType="NVarChar(50) NOT NULL", CanBeNull=false)]
		public string Namespace
		{
			get
			{
				return this._Namespace;
			}
			set
			{
				if ((this._Namespace != value))
				{
					this.OnNamespaceChanging(value);
					this.SendPropertyChanging();
					this._Namespace = value;
					this.SendPropertyChanged("Namespace");
					this.OnNamespaceChanged();
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Class", DbType="NVarChar(50) NOT NULL", CanBeNull=false)]
		public string Class
		{
			get
			{
				return this._Class;
			}
			set
			{
				if ((this._Class != value))
				{
					this.OnClassChanging(value);
					this.SendPropertyChanging();
					this._Class = value;
					this.SendPropertyChanged("Class");
					this.OnClassChanged();
				}
			}
		}
		
		/// <summary>
		/// The SQL date type keeps only the calendar day, so any time of day in this DateTime is
		/// lost on save and reads back as midnight.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Date", DbType="Date NOT NULL")]
		public System.DateTime Date
		{
			get
			{
				return this._Date;
			}
			set
			{
				if ((this._Date != value))
				{
					this.OnDateChanging(value);
					this.SendPropertyChanging();
					this._Date = value;
					this.SendPropertyChanged("Date");
					this.OnDateChanged();
				}
			}
		}
		
		/// <summary>
		/// The SQL time type holds a time of day, so a negative TimeSpan, or one of a day or
		/// longer, cannot be stored in this column.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Time", DbType="Time NOT NULL")]
		public System.TimeSpan Time
		{
			get
			{
				return this._Time;
			}
			set
			{
				if ((this._Time != value))
				{
					this.OnTimeChanging(value);
					this.SendPropertyChanging();
					this._Time = value;
					this.SendPropertyChanged("Time");
					this.OnTimeChanged();
				}
			}
		}
		
		/// <summary>
		/// A DateTime still at its default value lies below the range of SQL datetime, so an insert
		/// fails unless MTIME is set; the same holds for the DateTime property.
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
					this.OnWorkPointChanging(value);
					this.SendPropertyChanging();
					this._WorkPoint = value;
					this.SendPropertyChanged("WorkPoint");
					this.OnWorkPointChanged();
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_DateTime", DbType="DateTime NOT NULL")]
		public System.DateTime DateTime
		{
			get
			{
				return this._DateTime;
			}
			set
			{
				if ((this._DateTime != value))
				{
					this.OnDateTimeChanging(value);
					this.SendPropertyChanging();
					this._DateTime = value;
					this.SendPropertyChanged("DateTime");
					this.OnDateTimeChanged();
				}
			}
		}

		public event PropertyChangingEventHandler PropertyChanging;

		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Raises PropertyChanging only when a handler is attached. It is virtual, so a subclass
		/// can change how notices go out.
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
