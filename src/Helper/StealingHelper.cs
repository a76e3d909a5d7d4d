/*
 * Runs the register checks used to verify a person or a car. It looks up deprivations in GIBDD
 * data by name and birth date. It looks up thefts by car body and plate. It also looks up the
 * car's special documents in the stolen special products register. Each check opens and disposes
 * its own UnitOfWork and returns a CheckBaseResponse: status Подтвержден with no Id when nothing
 * is found, or НеПодтвержден with the found record's Id otherwise. GetMessageStealing turns
 * StealingCarInfo results into a multi-line report text.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Data.SqlClient;
using System.Linq;
using IS.DaldeNia.Core.Data;
using IS.DaldeNia.Core.Data.Domain.EPGU.Arguments;
using IS.DaldeNia.Core.Data.Domain.EPGU.Web;
using IS.DaldeNia.DAL.Common;
using IS.DaldeNia.DAL.Registration;
using IS.DaldeNia.DAL.Stealing.Infrastructure;
using IS.DaldeNia.Platform.Core.Data;

namespace IS.DaldeNia.DAL.Stealing.Helper
{
    public static class StealingHelper
    {
        /// <summary>
        /// Surname, first name and middle name are compared without regard to case, through UPPER
        /// on both sides, while the birth date must be exactly equal.
        /// </summary>
        public static CheckBaseResponse CheckDeprivationByGibdd(CheckDeprivationEPGUArgument argument)
        {
            using (var unit = new UnitOfWork(false))
            {
                // The middle name condition is appended only when MiddleName is not null, yet the
                // argument array always holds four values, so placeholder {3} keeps pointing at
                // BirthDate whether {2} appears in the text or not.
                var result = unit.ExecuteQuery<GibddDeprivation>(@"Select p.* from GibddDeprivationSet p
                                where UPPER(p.Surname)=UPPER({0}) AND UPPER(p.Firstname)=UPPER({1})" +
                                          (argument.MiddleName != null ? "AND UPPER(p.Middlename)=UPPER({2})" : "") + " AND p.BirthDate={3}",
                                          new object[] { argument.Surname, argument.FirstName, argument.MiddleName, argument.BirthDate }).ToList();

                // Only the first row's Id is returned; with several matches the row taken is
                // whatever the query yields first, since there is no ORDER BY.
                if (result != null && result.Count > 0)
                    return new CheckBaseResponse(result.First().Id, "Есть лишение по матер.ГИБДД", Status.НеПодтвержден);
                
                return new CheckBaseResponse(null, "Отсутствуют лишения по матер. ГИБДД",Status.Подтвержден);
            }            
        }
        /// <summary>
        /// Проверка кузова/ГРЗ по угонам
        /// </summary>
        public static CheckBaseResponse CheckStealing(CarView carView, out string type, out string number, bool isCheckup = false)
        {
            // type and number are set from the match only on a hit and are null on every other
            // path, because out parameters must be assigned before each return.
            using (var unit = new UnitOfWork(false))
            {
                var dao = new StealingDAO(unit);

                // Passes false for the interface's findWithReturn parameter.
                var stealingInfos = dao.GetStealingByCarView(carView, false);

                // isCheckup only switches the message between singular and plural wording; this
                // confirmed result with no Id is what every non-hit path returns.
                var result = new CheckBaseResponse(null, isCheckup?"Машины отсутствуют в реестре угона":"Машина отсутствует в реестре угона", Status.Подтвержден);

                if (stealingInfos.Any())
                {
                    var stealingInfo = stealingInfos.FirstOrDefault();
                    if (stealingInfo != null)
                    {

                        // A hit needs the first StealingCarInfo to have a non-empty StealingList;
                        // a first info with an empty list still ends in the confirmed result.
                        var steal = stealingInfo.StealingList.FirstOrDefault();
                        if (steal != null)
                        {
                            // type and number come from the matched info group, while the returned
                            // Id is that of the group's first theft record.
                            type = stealingInfo.Type;
                            number = stealingInfo.Number;
                            return new CheckBaseResponse(steal.Id, isCheckup ? "Машины найдены в реестре угона" : "Машина найдена в реестре угона", Status.НеПодтвержден);
                        }

                        type = null;
                        number = null;
                        return result;
                    }

                    type = null;
                    number = null;
                    return result;
                }

                type = null;
                number = null;
                return result;

            }
        }

        /// <summary>
        /// The PSM and SVR checks run the same special document lookup for the same car and differ
        /// only in their message text.
        /// </summary>
        public static CheckBaseResponse CheckStealingPSM(CarView carView,bool isCheckup = false)
        {
            var stealingPSM = GetStealingSpecialDocument(carView);

            if (stealingPSM != null)
            {
                return new CheckBaseResponse(stealingPSM.Id, "ПСМ найден в реестре похищенной спецпродукции", Status.НеПодтвержден);
            }

            return new CheckBaseResponse(null, isCheckup?"ПСМ машин отсутствует в реестре похищенной спецпродукции":"ПСМ отсутствует в реестре похищенной спецпродукции", Status.Подтвержден);
        }

        public static CheckBaseResponse CheckStealingSVR(CarView carView, bool isCheckup = false)
        {
            var stealingSVR = GetStealingSpecialDocument(carView);

            if (stealingSVR != null)
            {
                return new CheckBaseResponse(stealingSVR.Id, "СВР найден в реестре похищенной спецпродукции", Status.НеПодтвержден);
            }

            return new CheckBaseResponse(null, isCheckup ? "СВР машин отсутствует в реестре похищенной спецпродукции" : "СВР отсутствует в реестре похищенной спецпродукции", Status.Подтвержден);
        }

        /// <summary>
        /// Returns the first special document matched for the car, or null when there is none; the
        /// unit of work is disposed before the caller gets the result.
        /// </summary>
        private static StealingSpecialDocument GetStealingSpecialDocument(CarView carView)
        {
            using (var unit = new UnitOfWork(false))
            {
                var dao = new StealingSpecialDocumentDAO(unit);

                return dao.GetStealingSDByCarView(carView).FirstOrDefault();

            }
        }

        /// <summary>
        /// Writes one header line per element, worded by MatchByDocuments, then two lines per theft
        /// record in its StealingList; an empty list gives an empty string.
        /// </summary>
        public static string GetMessageStealing(List<StealingCarInfo> elements)
        {
            var result = String.Empty;
            foreach (var element in elements)
            {
                result += element.MatchByDocuments ? "В базе угона обнаружены машины совпадающие по документам ("+element.Type+": "+element.Number+" )" +Environment.NewLine : "В базе угона обнаружены машины с совпадающим номером агрегата (" + element.Type + " " + element.Number + " )"+Environment.NewLine;

                foreach (var info in element.StealingList)
                {
                    // Each blank text field, and a missing theft date, is shown as НЕ ЗАПОЛНЕНО,
                    // so every record keeps the same layout.
                    var carName = !String.IsNullOrWhiteSpace(info.CarName) ? info.CarName : "НЕ ЗАПОЛНЕНО";
                    var carMark = !String.IsNullOrWhiteSpace(info.Mark) ? info.Mark : "НЕ ЗАПОЛНЕНО";
                    var carColor = !String.IsNullOrWhiteSpace(info.Color) ? info.Color : "НЕ ЗАПОЛНЕНО";
                    var carDateStealing = info.DateStealing.HasValue ? info.DateStealing.Value.ToShortDateString() : "НЕ ЗАПОЛНЕНО";
                    var carEngineNumber = !String.IsNullOrWhiteSpace(info.EngineNumber) ? info.EngineNumber : "НЕ ЗАПОЛНЕНО";
                    var carGRZ = !String.IsNullOrWhiteSpace(info.GrzNumber) ? info.GrzNumber : "НЕ ЗАПОЛНЕНО";
                    var ownerName = !String.IsNullOrWhiteSpace(info.OwnerName) ? info.OwnerName : "НЕ ЗАПОЛНЕНО";

                    // Name, make, colour and theft date form the first line, and engine number,
                    // plate and owner the second, with fields separated by '; '; a record with
                    // only a plate gives 'ГРЗ: <plate>; Владелец: НЕ ЗАПОЛНЕНО' as its second
                    // line.
                    result += "Наименование машины: " + carName + "; ";
                    result += "Марка машины: " + carMark + "; ";
                    result += "Цвет: " + carColor + "; ";
                    result += "Дата угона: " + carDateStealing + Environment.NewLine;
                    result += "Номер двигателя: " + carEngineNumber + "; ";
                    result += "ГРЗ: " + carGRZ + "; ";
                    result += "Владелец: " + ownerName + Environment.NewLine;

                }
            }
            return result;
        }

    }
}
