/*
 * Maps the ICSWMS_BFSys database for LINQ to SQL and gives callers one entry point for querying
 * and saving its entities. Each instance is built from a connection and a mapping source, and by
 * default it reads the attribute mappings on the entity classes. Each table property returns the
 * typed table for one entity class. Queries on those tables run against the connection given to
 * the constructor, and changes tracked through them are written back when the context submits.
 */
namespace BrilaTro.Entity
{
	using System.Data.Linq;
	using System.Data.Linq.Mapping;
	using System.Data;
	using System.Linq.Expressions;

	/// <summary>
	/// The database name given here is used only when the connection does not name a database.
	/// </summary>
	[global::System.Data.Linq.Mapping.DatabaseAttribute(Name="ICSWMS_BFSys")]
	public class EntityDataContext : System.Data.Linq.DataContext
	{
		
		/// <summary>
		/// Static, so attribute metadata is read once and shared by every context built with the
		/// default mapping, instead of being rebuilt per instance.
		/// </summary>
		private static System.Data.Linq.Mapping.MappingSource mappingSource = new AttributeMappingSource();
		/// <summary>
		/// The connection string comes from the application settings, so changing the target
		/// database needs no code change.
		/// </summary>
		public EntityDataContext() : 
				base(global::BrilaTro.Entity.Properties.Settings.Default.ICSWMS_BFSysConnectionString1, mappingSource)
		{
		}
		
		public EntityDataContext(string connection) : 
				base(connection, mappingSource)
		{
		}
		
		/// <summary>
		/// Passing an open connection lets several contexts or plain ADO.NET code share it.
		/// </summary>
		public EntityDataContext(System.Data.IDbConnection connection) : 
				base(connection, mappingSource)
		{
		}
		
		/// <summary>
		/// In these overloads the mappingSource parameter shadows the static field, so the caller's
		/// mapping replaces the attribute mapping entirely.
		/// </summary>
		public EntityDataContext(string connection, System.Data.Linq.Mapping.MappingSource mappingSource) : 
				base(connection, mappingSource)
		{
		}
		
		public EntityDataContext(System.Data.IDbConnection connection, System.Data.Linq.Mapping.MappingSource mappingSource) : 
				base(connection, mappingSource)
		{
		}
		
		/// <summary>
		/// Every table property is a thin wrapper over GetTable. A query built on it runs only when
		/// enumerated, and inserts or deletes queued on it reach the database on SubmitChanges.
		/// </summary>
		public System.Data.Linq.Table<LANTAVIAStorage> LANTAVIAStorage
		{
			get
			{
				return this.GetTable<LANTAVIAStorage>();
			}
		}

		public System.Data.Linq.Table<ICSMO> ICSMO
		{
			get
			{
				return this.GetTable<ICSMO>();
			}
		}

		public System.Data.Linq.Table<ICSMOBOM> ICSMOBOM
		{
			get
			{
				return this.GetTable<ICSMOBOM>();
			}
		}

		public System.Data.Linq.Table<ICSERPTime> ICSERPTime
		{
			get
			{
				return this.GetTable<ICSERPTime>();
			}
		}

		public System.Data.Linq.Table<ICSOP> ICSOP
		{
			get
			{
				return this.GetTable<ICSOP>();
			}
		}

		public System.Data.Linq.Table<ICSROUTE> ICSROUTE
		{
			get
			{
				return this.GetTable<ICSROUTE>();
			}
		}

		public System.Data.Linq.Table<ICSROUTE2OP> ICSROUTE2OP
		{
			get
			{
				return this.GetTable<ICSROUTE2OP>();
			}
		}

		public System.Data.Linq.Table<ICSITEM2ROUTE> ICSITEM2ROUTE
		{
			get
			{
				return this.GetTable<ICSITEM2ROUTE>();
			}
		}

		public System.Data.Linq.Table<ICSITEMROUTE2OP> ICSITEMROUTE2OP
		{
			get
			{
				return this.GetTable<ICSITEMROUTE2OP>();
			}
		}

		public System.Data.Linq.Table<LANTAVIADepartment> LANTAVIADepartment
		{
			get
			{
				return this.GetTable<LANTAVIADepartment>();
			}
		}

		public System.Data.Linq.Table<LANTAVIARdStyle> LANTAVIARdStyle
		{
			get
			{
				return this.GetTable<LANTAVIARdStyle>();
			}
		}

		public System.Data.Linq.Table<ICSSODispatch> ICSSODispatch
		{
			get
			{
				return this.GetTable<ICSSODispatch>();
			}
		}

		public System.Data.Linq.Table<LANTAVIATransVouchs> LANTAVIATransVouchs
		{
			get
			{
				return this.GetTable<LANTAVIATransVouchs>();
			}
		}

		public System.Data.Linq.Table<ICSLOTONWIPCheck> ICSLOTONWIPCheck
		{
			get
			{
				return this.GetTable<ICSLOTONWIPCheck>();
			}
		}

		public System.Data.Linq.Table<LANTAVIAMaterial> LANTAVIAMaterial
		{
			get
			{
				return this.GetTable<LANTAVIAMaterial>();
			}
		}

		public System.Data.Linq.Table<ICSPOArrive> ICSPOArrive
		{
			get
			{
				return this.GetTable<ICSPOArrive>();
			}
		}

		public System.Data.Linq.Table<LANTAVIAMaterialPick> LANTAVIAMaterialPick
		{
			get
			{
				return this.GetTable<LANTAVIAMaterialPick>();
			}
		}

		public System.Data.Linq.Table<ICSPO_PoMain> ICSPO_PoMain
		{
			get
			{
				return this.GetTable<ICSPO_PoMain>();
			}
		}

		public System.Data.Linq.Table<ICSINVENTORY> ICSINVENTORY
		{
			get
			{
				return this.GetTable<ICSINVENTORY>();
			}
		}
	}
	#pragma warning restore 1591
}
