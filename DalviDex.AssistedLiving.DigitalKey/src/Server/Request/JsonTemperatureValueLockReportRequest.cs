/*
 * Adds a temperature reading, and the time it was checked, to the shared lock report fields for a
 * TemperatureValueLockReport. ValueCelsius is copied unchanged as an integer, while CheckedAt
 * carries the model's Created DateTime as DateTimeHandler text. The base mapping runs first in
 * both directions, and a false from it ends the method.
 */
using System;
using Newtonsoft.Json;
using SharedCore.Helpers;
using DalviDex.AssistedLiving.DigitalKey.Model.Reports;

namespace DalviDex.AssistedLiving.DigitalKey.Server.Request
{
    internal class JsonTemperatureValueLockReportRequest : JsonLockReportRequest
    {
        [JsonProperty("ValueCelsius")]
        internal Int32 ValueCelsius { get; set; }

        [JsonProperty("CheckedAt")]
        internal String CheckedAt { get; set; } = String.Empty;

        public override Boolean MapFromModel(Object modelObject)
        {
            if (!base.MapFromModel(modelObject))
            {
                return false;
            }
            
            if (modelObject is TemperatureValueLockReport request)
            {
                ValueCelsius = request.ValueCelsius;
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

            if (modelObject is TemperatureValueLockReport request)
            {
                // Both values are written only after the type check, so a model of another type
                // keeps its own values.
                request.ValueCelsius = ValueCelsius;
                request.Created = DateTimeHandler.GetUTCDateTimeFromISO8601UTCString(CheckedAt);
                return true;
            }

            return false;
        }
    }
}
