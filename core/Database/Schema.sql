-- Схема БД системы (SQL Server): таблицы сущностей, представления, функции и процедуры,
-- которые читает IS.DaldeNia.DAL.Stealing. Пакеты разделены строкой GO.

CREATE TABLE [dbo].[InspectorateSet] (
    Id bigint IDENTITY(1,1) PRIMARY KEY,
    Code int NULL,
    Name nvarchar(255) NULL
)
GO
CREATE TABLE [dbo].[InspectorSet] (
    Id bigint IDENTITY(1,1) PRIMARY KEY,
    Name nvarchar(255) NULL
)
GO
CREATE TABLE [dbo].[StealingSet] (
    Id bigint IDENTITY(1,1) PRIMARY KEY,
    Inspectorate_Id bigint NULL REFERENCES InspectorateSet (Id),
    Mark nvarchar(100) NULL,
    CarName nvarchar(255) NULL,
    Color nvarchar(100) NULL,
    OwnerName nvarchar(255) NULL,
    GrzNumber nvarchar(50) NULL,
    VIN nvarchar(50) NULL,
    EngineNumber nvarchar(50) NULL,
    WorkNumber nvarchar(50) NULL,
    TransmissionNumber nvarchar(50) NULL,
    MainAxleNumber nvarchar(50) NULL,
    OtherAxleNumber nvarchar(50) NULL,
    PsmSerie nvarchar(10) NULL,
    PsmNumber int NULL,
    SvrSerie nvarchar(10) NULL,
    SvrNumber int NULL,
    DateStealing datetime NULL,
    DateReturn datetime NULL
)
GO
CREATE TABLE [dbo].[SubtypeSet] (
    Id bigint IDENTITY(1,1) PRIMARY KEY,
    Name nvarchar(255) NULL,
    Code int NULL,
    SpecialDocumentType_Id bigint NOT NULL
)
GO
CREATE TABLE [dbo].[RegionSet] (
    Id bigint IDENTITY(1,1) PRIMARY KEY,
    Name nvarchar(255) NULL
)
GO
CREATE TABLE [dbo].[StealingSpecialDocumentSet] (
    Id bigint IDENTITY(1,1) PRIMARY KEY,
    Inspectorate_Id bigint NULL REFERENCES InspectorateSet (Id),
    Subtype_Id bigint NULL REFERENCES SubtypeSet (Id),
    Serie nvarchar(10) NULL,
    StartNumber int NOT NULL,
    EndNumber int NOT NULL,
    DateStealing datetime NULL,
    DateReturn datetime NULL,
    Operation_Id bigint NULL,
    IsLostMshType nvarchar(255) NULL
)
GO
CREATE TABLE [dbo].[GibddDeprivationSet] (
    Id bigint IDENTITY(1,1) PRIMARY KEY,
    Surname nvarchar(100) NULL,
    Firstname nvarchar(100) NULL,
    Middlename nvarchar(100) NULL,
    BirthDate datetime NULL,
    Inspectorate_Id bigint NULL REFERENCES InspectorateSet (Id),
    Inspector_Id bigint NULL REFERENCES InspectorSet (Id)
)
GO
CREATE TABLE [dbo].[GibddDeprivationArticleSet] (
    Id bigint IDENTITY(1,1) PRIMARY KEY,
    GibddDeprivation_Id bigint NOT NULL REFERENCES GibddDeprivationSet (Id),
    Article nvarchar(100) NULL
)
GO
CREATE TABLE [dbo].[GuardControlSet] (
    Id bigint IDENTITY(1,1) PRIMARY KEY,
    Inspectorate_Id bigint NULL REFERENCES InspectorateSet (Id),
    Name nvarchar(255) NULL,
    BirthDate datetime NULL,
    INN nvarchar(12) NULL,
    IsPhysicalPerson bit NOT NULL,
    Note nvarchar(1000) NULL
)
GO
CREATE TABLE [dbo].[CarConstraintRegisterSet] (
    Id bigint IDENTITY(1,1) PRIMARY KEY,
    OwnerName nvarchar(255) NULL,
    OwnerAddress nvarchar(255) NULL,
    Mark nvarchar(100) NULL,
    CarName nvarchar(255) NULL,
    Color nvarchar(100) NULL,
    NumberLetter nvarchar(50) NULL,
    VIN nvarchar(50) NULL,
    WorkNumber nvarchar(50) NULL,
    EngineNumber nvarchar(50) NULL,
    TransmissionNumber nvarchar(50) NULL,
    MainAxleNumber nvarchar(50) NULL,
    IssueYear int NULL,
    DateConstraint datetime NULL,
    PsmSerie nvarchar(10) NULL,
    PsmNumber int NULL,
    PsmIssued nvarchar(255) NULL,
    SvrSerie nvarchar(10) NULL,
    SvrNumber int NULL,
    SvrIssueDate datetime NULL,
    SvrIssued nvarchar(255) NULL,
    PsmIssueDate datetime NULL,
    OwnershipDocumentNumber nvarchar(50) NULL,
    OwnershipDocumentIssued nvarchar(255) NULL,
    OwnershipDocumentIssueDate datetime NULL,
    GrzNumber nvarchar(50) NULL,
    Note nvarchar(1000) NULL,
    Inspectorate_Id bigint NULL REFERENCES InspectorateSet (Id),
    CarConstraintType_Id bigint NULL,
    GrzDateRegistration datetime NULL,
    DateRemoval datetime NULL,
    OtherAxleNumber nvarchar(50) NULL,
    ReceptFrom nvarchar(255) NULL
)
GO
CREATE TABLE [dbo].[UTMLimitationByFSSPSet] (
    Id bigint IDENTITY(1,1) PRIMARY KEY,
    Inspectorate_Id bigint NULL REFERENCES InspectorateSet (Id),
    ActivateDate datetime NOT NULL,
    Surname nvarchar(100) NULL,
    Firstname nvarchar(100) NULL,
    Middlename nvarchar(100) NULL,
    BirthDate datetime NULL
)
GO
CREATE TABLE [dbo].[FSSPRequestSet] (
    Id bigint IDENTITY(1,1) PRIMARY KEY
)
GO
CREATE TABLE [dbo].[FSSPRequestItemSet] (
    Id bigint IDENTITY(1,1) PRIMARY KEY,
    FSSPRequest_Id bigint NOT NULL REFERENCES FSSPRequestSet (Id)
)
GO
CREATE TABLE [dbo].[PhysicalPersonSet] (
    Id bigint IDENTITY(1,1) PRIMARY KEY,
    Surname nvarchar(100) NULL,
    Firstname nvarchar(100) NULL,
    Middlename nvarchar(100) NULL,
    BirthDate datetime NULL
)
GO
CREATE TABLE [dbo].[FSSPReplyItemSet] (
    Id bigint IDENTITY(1,1) PRIMARY KEY,
    FSSPRequestItem_Id bigint NOT NULL REFERENCES FSSPRequestItemSet (Id),
    Person_Id bigint NOT NULL REFERENCES PhysicalPersonSet (Id)
)
GO
CREATE TABLE [dbo].[CarSet] (
    Id bigint IDENTITY(1,1) PRIMARY KEY,
    Number nvarchar(50) NULL,
    Inspectorate_Id bigint NULL REFERENCES InspectorateSet (Id),
    Mark nvarchar(100) NULL,
    CarName nvarchar(255) NULL,
    PersonName nvarchar(255) NULL,
    VIN nvarchar(50) NULL,
    GrzSerie nvarchar(10) NULL,
    GrzNumber int NULL,
    GrzRegion int NULL,
    EngineNumber nvarchar(50) NULL,
    WorkNumber nvarchar(50) NULL,
    TransmissionNumber nvarchar(50) NULL,
    MainAxleNumber nvarchar(50) NULL,
    OtherAxleNumbers nvarchar(50) NULL,
    PsmSerie nvarchar(10) NULL,
    PsmNumber int NULL,
    DiscardPsmSerie nvarchar(10) NULL,
    DiscardPsmNumber int NULL,
    SvrSerie nvarchar(10) NULL,
    SvrNumber int NULL,
    DiscardSvrSerie nvarchar(10) NULL,
    DiscardSvrNumber int NULL,
    RegistrationDate datetime NULL
)
GO
CREATE TABLE [dbo].[CarDeregistrationOperationSet] (
    Id bigint IDENTITY(1,1) PRIMARY KEY,
    Car_Id bigint NOT NULL REFERENCES CarSet (Id)
)
GO

-- Карточка машины: ГРЗ "0012 АВ 77", документы "АА 001234", как их пишет StealingDAO.
CREATE VIEW [dbo].[vwCar] AS
SELECT c.*, c.IssuedGrz AS GrzSerieNumber
FROM (
    SELECT Id AS Car_Id, Number, Inspectorate_Id, Mark, CarName, PersonName, VIN, GrzSerie, GrzNumber, GrzRegion,
        EngineNumber, WorkNumber, TransmissionNumber, MainAxleNumber, OtherAxleNumbers,
        PsmSerie, PsmNumber, DiscardPsmSerie, DiscardPsmNumber, SvrSerie, SvrNumber, DiscardSvrSerie, DiscardSvrNumber, RegistrationDate,
        CASE WHEN GrzNumber IS NULL THEN NULL ELSE CONCAT(RIGHT(CONCAT('0000', GrzNumber), 4), ' ', GrzSerie, ' ', GrzRegion) END AS IssuedGrz,
        CASE WHEN SvrNumber IS NULL THEN NULL ELSE CONCAT(SvrSerie, ' ', RIGHT(CONCAT('000000', SvrNumber), 6)) END AS IssuedSvr,
        CASE WHEN DiscardSvrNumber IS NULL THEN NULL ELSE CONCAT(DiscardSvrSerie, ' ', RIGHT(CONCAT('000000', DiscardSvrNumber), 6)) END AS DiscardSvr,
        CASE WHEN PsmNumber IS NULL THEN NULL ELSE CONCAT(PsmSerie, ' ', RIGHT(CONCAT('000000', PsmNumber), 6)) END AS CurrentPsm
    FROM CarSet
) c
GO
-- Машины, не снятые с учета.
CREATE VIEW [dbo].[vwCarActual] AS
SELECT v.* FROM vwCar v
WHERE NOT EXISTS (SELECT 1 FROM CarDeregistrationOperationSet d WHERE d.Car_Id = v.Car_Id)
GO
CREATE VIEW [dbo].[vwGuardControl] AS
SELECT g.Id, g.Name, g.BirthDate, g.INN, g.Note, i.Code AS InspectorateCode
FROM GuardControlSet g LEFT JOIN InspectorateSet i ON i.Id = g.Inspectorate_Id
GO
CREATE VIEW [dbo].[vwGibddDeprivation] AS
SELECT d.Id, d.Surname, d.Firstname, d.Middlename, d.BirthDate, i.Code AS InspectorateCode
FROM GibddDeprivationSet d LEFT JOIN InspectorateSet i ON i.Id = d.Inspectorate_Id
GO
CREATE VIEW [dbo].[vwCarConstraintRegister] AS
SELECT cr.*, i.Code AS InspectorateCode
FROM CarConstraintRegisterSet cr LEFT JOIN InspectorateSet i ON i.Id = cr.Inspectorate_Id
GO

-- Поиск угона: пустой или NULL фильтр не ограничивает свой столбец, остальные ищутся по
-- вхождению без учета регистра.
CREATE FUNCTION [dbo].[fnGetStealingCar] (@mark nvarchar(100), @grz nvarchar(50), @vin nvarchar(50),
    @engineNumber nvarchar(50), @workNumber nvarchar(50), @transmissionNumber nvarchar(50),
    @mainAxleNumber nvarchar(50), @personName nvarchar(255), @psm nvarchar(50), @svr nvarchar(50))
RETURNS TABLE
AS
RETURN
(
    SELECT s.* FROM StealingSet s
    WHERE (ISNULL(@mark, '') = '' OR UPPER(s.Mark) LIKE CONCAT('%', UPPER(@mark), '%'))
        AND (ISNULL(@grz, '') = '' OR UPPER(s.GrzNumber) LIKE CONCAT('%', UPPER(@grz), '%'))
        AND (ISNULL(@vin, '') = '' OR UPPER(s.VIN) LIKE CONCAT('%', UPPER(@vin), '%'))
        AND (ISNULL(@engineNumber, '') = '' OR UPPER(s.EngineNumber) LIKE CONCAT('%', UPPER(@engineNumber), '%'))
        AND (ISNULL(@workNumber, '') = '' OR UPPER(s.WorkNumber) LIKE CONCAT('%', UPPER(@workNumber), '%'))
        AND (ISNULL(@transmissionNumber, '') = '' OR UPPER(s.TransmissionNumber) LIKE CONCAT('%', UPPER(@transmissionNumber), '%'))
        AND (ISNULL(@mainAxleNumber, '') = '' OR UPPER(s.MainAxleNumber) LIKE CONCAT('%', UPPER(@mainAxleNumber), '%'))
        AND (ISNULL(@personName, '') = '' OR UPPER(s.OwnerName) LIKE CONCAT('%', UPPER(@personName), '%'))
        AND (ISNULL(@psm, '') = '' OR UPPER(CONCAT(s.PsmSerie, ' ', s.PsmNumber)) LIKE CONCAT('%', UPPER(@psm), '%'))
        AND (ISNULL(@svr, '') = '' OR UPPER(CONCAT(s.SvrSerie, ' ', s.SvrNumber)) LIKE CONCAT('%', UPPER(@svr), '%'))
)
GO
-- Зарегистрированные машины инспекции (все при NULL) с документом типа @type (ПСМ, СВР, ГРЗ)
-- этой серии и номером в диапазоне.
CREATE FUNCTION [dbo].[GetSubtypeInfoNow] (@inspectorate_id bigint, @serie nvarchar(10), @startNumber bigint,
    @endNumber bigint, @type nvarchar(10))
RETURNS TABLE
AS
RETURN
(
    SELECT v.GrzSerie, v.GrzNumber, v.CarName, v.PersonName, v.RegistrationDate, @type AS Type,
        v.CurrentPsm AS CurrentPSM, v.SvrSerie, v.SvrNumber AS SVRNumber
    FROM vwCarActual v
    WHERE (@inspectorate_id IS NULL OR v.Inspectorate_Id = @inspectorate_id)
        AND ((@type = N'ПСМ' AND v.PsmSerie = @serie AND v.PsmNumber BETWEEN @startNumber AND @endNumber)
            OR (@type = N'СВР' AND v.SvrSerie = @serie AND v.SvrNumber BETWEEN @startNumber AND @endNumber)
            OR (@type = N'ГРЗ' AND v.GrzSerie = @serie AND v.GrzNumber BETWEEN @startNumber AND @endNumber))
)
GO
CREATE FUNCTION [dbo].[IsSubtypeInOperation] (@inspectorate_id bigint, @serie nvarchar(10), @startNumber bigint,
    @endNumber bigint, @type nvarchar(10))
RETURNS bit
AS
BEGIN
    RETURN (SELECT CAST(CASE WHEN EXISTS (SELECT 1 FROM [dbo].[GetSubtypeInfoNow](@inspectorate_id, @serie, @startNumber, @endNumber, @type)) THEN 1 ELSE 0 END AS bit))
END
GO

-- Дубликаты: записи, равные во всех столбцах данных, в инспекции (во всех при NULL);
-- остается запись с наименьшим Id.
CREATE PROCEDURE [dbo].[spDeleteDublStealing] @inspectorate_Id bigint
AS
DELETE FROM StealingSet
WHERE (@inspectorate_Id IS NULL OR Inspectorate_Id = @inspectorate_Id)
    AND Id NOT IN (SELECT MIN(Id) FROM StealingSet GROUP BY Inspectorate_Id, Mark, CarName, Color, OwnerName, GrzNumber, VIN,
        EngineNumber, WorkNumber, TransmissionNumber, MainAxleNumber, OtherAxleNumber, PsmSerie, PsmNumber, SvrSerie, SvrNumber,
        DateStealing, DateReturn)
GO
CREATE PROCEDURE [dbo].[spGetCountDublStealing] @inspectorate_Id bigint
AS
RETURN (SELECT COUNT(*) FROM StealingSet
WHERE (@inspectorate_Id IS NULL OR Inspectorate_Id = @inspectorate_Id)
    AND Id NOT IN (SELECT MIN(Id) FROM StealingSet GROUP BY Inspectorate_Id, Mark, CarName, Color, OwnerName, GrzNumber, VIN,
        EngineNumber, WorkNumber, TransmissionNumber, MainAxleNumber, OtherAxleNumber, PsmSerie, PsmNumber, SvrSerie, SvrNumber,
        DateStealing, DateReturn))
GO
CREATE PROCEDURE [dbo].[spDeleteDublConstraint] @inspectorate_Id bigint
AS
DELETE FROM CarConstraintRegisterSet
WHERE (@inspectorate_Id IS NULL OR Inspectorate_Id = @inspectorate_Id)
    AND Id NOT IN (SELECT MIN(Id) FROM CarConstraintRegisterSet GROUP BY OwnerName, OwnerAddress, Mark, CarName, Color,
        NumberLetter, VIN, WorkNumber, EngineNumber, TransmissionNumber, MainAxleNumber, IssueYear, DateConstraint, PsmSerie,
        PsmNumber, PsmIssued, SvrSerie, SvrNumber, SvrIssueDate, SvrIssued, PsmIssueDate, OwnershipDocumentNumber,
        OwnershipDocumentIssued, OwnershipDocumentIssueDate, GrzNumber, Note, Inspectorate_Id, CarConstraintType_Id,
        GrzDateRegistration, DateRemoval, OtherAxleNumber, ReceptFrom)
GO
