/*
 * Entity Framework context for the application's data, opened through the DaldeNiaConnection
 * setting. The model is built from a fixed list of entity types, each mapped to a table named
 * after its class plus "Set", and foreign keys are found by the Type_Id naming rule. The null
 * initializer means EF neither creates nor migrates the database, which the schema script builds.
 */
using System;
using System.Data.Entity;
using System.Data.Entity.Core.Metadata.Edm;
using System.Data.Entity.ModelConfiguration.Conventions;
using IS.DaldeNia.Core.Data;
using IS.DaldeNia.Platform.Core.Data;
using IS.DaldeNia.Platform.DAL.Common;

namespace IS.DaldeNia.DAL.Common
{
    /// <summary>
    /// Единица работы системы. Подключение берется по имени DaldeNiaConnection из настроек
    /// приложения (на рабочем сервере - SQL Server); схема БД - Database/Schema.sql.
    /// </summary>
    public class UnitOfWork : UnitOfWorkBase
    {
        public const string ConnectionName = "DaldeNiaConnection";

        /// <summary>
        /// Types neither listed here nor reachable through a listed type's navigation properties
        /// stay out of the model, and DbSet&lt;T&gt;() fails for them.
        /// </summary>
        private static readonly Type[] entityTypes =
        {
            typeof(Inspectorate), typeof(Inspector), typeof(Stealing), typeof(StealingSpecialDocument),
            typeof(Subtype), typeof(Region), typeof(GibddDeprivation), typeof(GibddDeprivationArticle),
            typeof(GuardControl), typeof(CarConstraintRegister), typeof(UTMLimitationByFSSP), typeof(FSSPRequest),
            typeof(FSSPRequestItem), typeof(FSSPReplyItem), typeof(PhysicalPerson), typeof(Car),
            typeof(CarDeregistrationOperation)
        };

        static UnitOfWork()
        {
            // Схема создается скриптом, а не Entity Framework.
            Database.SetInitializer<UnitOfWork>(null);
        }

        /// <param name="lazyLoadingEnabled">false - для коротких единиц только на чтение</param>
        public UnitOfWork(bool lazyLoadingEnabled)
            : base(ConnectionName)
        {
            // With false, navigation properties such as Stealing.Inspectorate stay null unless
            // they are loaded explicitly.
            Configuration.LazyLoadingEnabled = lazyLoadingEnabled;
        }

        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            foreach (var type in entityTypes)
            {
                modelBuilder.RegisterEntityType(type);
            }
            // Example: Stealing maps to StealingSet and UTMLimitationByFSSP maps to
            // UTMLimitationByFSSPSet; this covers every type in the model.
            modelBuilder.Types().Configure(x => x.ToTable(x.ClrType.Name + "Set"));
            modelBuilder.Conventions.Add(new UnderscoreForeignKeyConvention());
        }

        /// <summary>
        /// Внешний ключ навигации Xxx - свойство Xxx_Id.
        /// </summary>
        private class UnderscoreForeignKeyConvention : ForeignKeyDiscoveryConvention
        {
            protected override bool MatchDependentKeyProperty(AssociationType associationType, AssociationEndMember dependentAssociationEnd,
                EdmProperty dependentProperty, EntityType principalEntityType, EdmProperty principalKeyProperty)
            {
                // Example: for Stealing.Inspectorate, principal Inspectorate with key Id yields
                // Stealing.Inspectorate_Id; a property with any other name is not taken as the
                // key.
                return dependentProperty.Name == principalEntityType.Name + "_" + principalKeyProperty.Name;
            }
        }
    }
}
