/*
 * Maps the battery values read during a lock session to and from their JSON request body. The base
 * JsonLockReportRequest maps its shared fields first. This class then copies the before and after
 * values, the optional resistor readings, depassivation attempts, temperature and energy cost
 * field by field in both directions. The report's Created time travels as the ISO 8601 UTC string
 * CheckedAt. A base failure or another report type returns false.
 */
using System;
using Newtonsoft.Json;
using SharedCore.Helpers;
using DalviDex.AssistedLiving.DigitalKey.Model.Reports;

namespace DalviDex.AssistedLiving.DigitalKey.Server.Request
{
    /// <summary>
    /// Request body for the battery values read from a lock during a session. The read time is the report's Created time.
    /// </summary>
    internal class JsonBatteryStatusLockReportRequest : JsonLockReportRequest
    {
        /// <summary>
        /// ValueBefore and ValueAfter are always present integers. Nothing is computed from them
        /// here, such as a difference.
        /// </summary>
        [JsonProperty("ValueBefore")]
        internal Int32 ValueBefore { get; set; }

        [JsonProperty("ValueAfter")]
        internal Int32 ValueAfter { get; set; }

        /// <summary>
        /// This and the other nullable fields below keep null as null in both directions. A lock
        /// that reports no resistor reading sends no value rather than zero.
        /// </summary>
        [JsonProperty("ResistorValueBefore")]
        internal Int32? ResistorValueBefore { get; set; }

        [JsonProperty("ResistorValueAfter")]
        internal Int32? ResistorValueAfter { get; set; }

        [JsonProperty("BatteryDepassivationAttempts")]
        internal Int32? BatteryDepassivationAttempts { get; set; }

        [JsonProperty("TemperatureCelsius")]
        internal Int32? TemperatureCelsius { get; set; }

        /// <summary>
        /// Copied as given; the unit is set by the report, not by this mapping.
        /// </summary>
        [JsonProperty("EnergyCost")]
        internal Int32? EnergyCost { get; set; }

        [JsonProperty("CheckedAt")]
        internal String CheckedAt { get; set; } = String.Empty;

        public override Boolean MapFromModel(Object modelObject)
        {
            if (!base.MapFromModel(modelObject))
            {
                return false;
            }

            if (modelObject is BatteryStatusLockReport request)
            {
                ValueBefore = request.ValueBefore;
                ValueAfter = request.ValueAfter;
                ResistorValueBefore = request.ResistorValueBefore;
                ResistorValueAfter = request.ResistorValueAfter;
                BatteryDepassivationAttempts = request.BatteryDepassivationAttempts;
                TemperatureCelsius = request.TemperatureCelsius;
                EnergyCost = request.EnergyCost;
                // The check time is taken from Created; the report has no field of its own for it.
                CheckedAt = DateTimeHandler.GetISO8601UTCString(request.Created);
                return true;
            }

            return false;
        }

        public override Boolean MapToModel(Object modelObject)
        {
            if (!base.MapToModel(modelObject))
            {
                return false;
            }

            if (modelObject is BatteryStatusLockReport request)
            {
                request.ValueBefore = ValueBefore;
                request.ValueAfter = ValueAfter;
                request.ResistorValueBefore = ResistorValueBefore;
                request.ResistorValueAfter = ResistorValueAfter;
                request.BatteryDepassivationAttempts = BatteryDepassivationAttempts;
                request.TemperatureCelsius = TemperatureCelsius;
                request.EnergyCost = EnergyCost;
                // CheckedAt is parsed back into Created, so both directions use the same field.
                request.Created = DateTimeHandler.GetUTCDateTimeFromISO8601UTCString(CheckedAt);
                return true;
            }

            return false;
        }
    }
}
