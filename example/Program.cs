// The host's part, in short: a database built by the SQL Server stand-in, the signed-in user's
// inspectorate, a few stolen cars, then the EPGU check of two cars.
using System;
using System.IO;
using IS.DaldeNia.Core.Data;
using IS.DaldeNia.DAL.Common;
using IS.DaldeNia.DAL.Stealing;
using IS.DaldeNia.DAL.Stealing.Helper;
using IS.DaldeNia.Platform.Core.Data;
using IS.DaldeNia.Platform.DAL.Common;
using SqlServerOnSqlite;

// Creates the database file in the temp folder before any UnitOfWork opens a connection.
SqlServerOnSqliteDatabase.Create(Path.Combine(Path.GetTempPath(), "daldenia-example.db"));

using (var unit = new UnitOfWork(true))
{
    var inspectorate = new Inspectorate { Code = 101, Name = "Инспекция Гостехнадзора" };
    unit.DbSet<Inspectorate>().Add(inspectorate);
    // Saving first assigns inspectorate.Id, which the Stealing rows and Current then use.
    unit.SaveChanges();
    // Sets the signed-in inspectorate that other code reads through Current.
    Current.Inspectorate = inspectorate;

    // For this row, PsmSerieNumber reads "ТС 123456" and SvrSerieNumber reads "СВ 004521".
    unit.DbSet<Stealing>().Add(new Stealing { Inspectorate_Id = inspectorate.Id, CarName = "Трактор", Mark = "МТЗ-82", Color = "Синий", EngineNumber = "Д240-123456", GrzNumber = "0012 АВ 77", PsmSerie = "ТС", PsmNumber = 123456, SvrSerie = "СВ", SvrNumber = 4521, OwnerName = "Иванов И.И.", DateStealing = new DateTime(2024, 3, 1) });
    unit.DbSet<Stealing>().Add(new Stealing { Inspectorate_Id = inspectorate.Id, CarName = "Экскаватор", Mark = "ЭО-2621", EngineNumber = "А41-777", WorkNumber = "88001", PsmSerie = "ТТ", PsmNumber = 17, SvrSerie = "СА", SvrNumber = 9 });
    unit.SaveChanges();
}

// The first car's engine number differs from the stored Д240-123456 only in letter case; no stored
// row has the second car's mark or engine number.
foreach (var car in new[]
{
    new CarView { Mark = "МТЗ-82", EngineNumber = "д240-123456" },
    new CarView { Mark = "Т-40", EngineNumber = "Д144-000001" }
})
{
    string type, number;
    var response = StealingHelper.CheckStealing(car, out type, out number);
    Console.WriteLine("Машина {0}, двигатель {1}: {2} ({3}), запись {4}, {5} {6}", car.Mark, car.EngineNumber, response.Message, response.Status, response.Id, type, number);
    // Each car gets a separate non-lazy unit that is disposed after the lookup.
    using (var unit = new UnitOfWork(false))
    {
        Console.WriteLine(StealingHelper.GetMessageStealing(new StealingDAO(unit).GetStealingByCarView(car)));
    }
}
