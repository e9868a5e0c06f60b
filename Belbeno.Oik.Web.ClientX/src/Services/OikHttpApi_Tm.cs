/*
 * Sends telemetry queries through the shared SendQuery helper and copies the answers into the
 * client models for statuses, analogs and accumulators. Each method wraps a typed request in its
 * data object, awaits SendQuery, then reads the Response that the same object carries. The batch
 * methods send addresses as comma-separated short strings and write the answers back by index.
 * This means the server's lists must match the request in order and be at least as long. Empty
 * input returns before any query is sent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Belbeno.Oik.Web.ClientX.Models.Tm;
using Belbeno.Oik.Web.Shared.EndpointModels;
using Belbeno.Oik.Web.Shared.EndpointModels.Tm;
using Belbeno.Oik.Web.Shared.EndpointModels.TmTree;


namespace Belbeno.Oik.Web.ClientX.Services
{
    public partial class OikHttpApi: Interfaces.IOikHttpApi
    {
        /// <summary>
        /// Gets the accumulators of one channel and RTU together with the names of that channel and
        /// RTU. The requested channelId and rtuId are passed into every TmAccum.CreateFromDto call,
        /// so each created model is tied to the ids it was asked for.
        /// </summary>
        public async Task<(string channelName, string rtuName, List<TmAccum> accums)> GetTmAccums(int channelId, int rtuId)
        {
            var data = new TmAccumsData
            {
                Request = new TmAccumsRequest
                {
                    ChannelId = channelId,
                    RtuId = rtuId
                }
            };

            // Response is read only after this await; reading it before SendQuery has run would
            // find it unfilled.
            await SendQuery(data);

            return (
                data.Response.ChannelName,
                data.Response.RtuName,
                data.Response.Accums.Select(dto => TmAccum.CreateFromDto(dto, channelId, rtuId)).ToList()
                );
        }

        /// <summary>
        /// Refreshes the three telemetry lists in place with one combined query whose answers go
        /// through UpdateFromDto. The call is a no-op only when all three lists are empty. If just
        /// one list has items, the other two are still sent, each as an empty string, because
        /// string.Join over no items returns "".
        /// </summary>
        public async Task UpdateTelemetry(List<TmStatus> statuses, List<TmAnalog> analogs, List<TmAccum> accums)
        {
            if (statuses.Count == 0 && analogs.Count == 0 && accums.Count == 0)
            {
                return;
            }
            
            // Each list becomes one string. For example, two statuses whose short addresses are A
            // and B give "A,B". Element order in the list fixes which response entry each model
            // later receives.
            var data = new TmData
            {
                Request = new TmRequest
                {
                    Statuses = string.Join(",", statuses.Select(s => 
                    {
                        return s.TmAddr.ToShortString();
                    })),
                    Analogs = string.Join(",", analogs.Select(s => 
                         {
                            return s.TmAddr.ToShortString();
                         })),
                    Accums = string.Join(",", accums.Select(s =>
                         {
                             return s.TmAddr.ToShortString();
                         })),
                }
            };

            await SendQuery(data);

            // Matching is by position: statuses[i] takes Response.Statuses[i]. If the response
            // list is shorter, the index throws after earlier models have already been updated.
            // Extra response entries are ignored.
            for (var i = 0; i < statuses.Count; i++)
            {
                statuses[i].UpdateFromDto(data.Response.Statuses[i]);
            }

            for (var i = 0; i < analogs.Count; i++)
            {
                analogs[i].UpdateFromDto(data.Response.Analogs[i]);
            }

            for (var i = 0; i < accums.Count; i++)
            {
                accums[i].UpdateFromDto(data.Response.Accums[i]);
            }
        }


        /// <summary>
        /// Обновление части телесигналов - метаинформация: Наименования, классы
        /// </summary>
        public async Task UpdateTelemetryInfo(List<TmStatus> statuses, List<TmAnalog> analogs, List<TmAccum> accums)
        {
            if (statuses.Count == 0 && analogs.Count == 0 && accums.Count == 0)
            {
                return;
            }

            // Uses the info request, so the same address strings ask for metadata instead of
            // current values.
            var data = new TmInfoData
            {
                Request = new TmInfoRequest
                {
                    Statuses = string.Join(",", statuses.Select(s =>
                    {
                        return s.TmAddr.ToShortString();
                    })),
                    Analogs = string.Join(",", analogs.Select(s =>
                    {
                        return s.TmAddr.ToShortString();
                    })),
                    Accums = string.Join(",", accums.Select(s =>
                     {
                         return s.TmAddr.ToShortString();
                     })),
                }
            };

            await SendQuery(data);

            for (var i = 0; i < statuses.Count; i++)
            {
                statuses[i].UpdateInfoFromDto(data.Response.Statuses[i]);
            }

            for (var i = 0; i < analogs.Count; i++)
            {
                analogs[i].UpdateInfoFromDto(data.Response.Analogs[i]);
            }

            for (var i = 0; i < accums.Count; i++)
            {
                accums[i].UpdateInfoFromDto(data.Response.Accums[i]);
            }
        }

        /// <summary>
        /// Обновление статусов
        /// </summary>
        public async Task UpdateStatusesInfo(List<TmStatus> statuses)
        {
            if (statuses.Count == 0)
            {
                return;
            }

            var data = new TmInfoData
            {
                Request = new TmInfoRequest
                {
                    Statuses = string.Join(",", statuses.Select(s =>
                    {
                        return s.TmAddr.ToShortString();
                    }))
                }
            };

            await SendQuery(data);

            for (var i = 0; i < statuses.Count; i++)
            {
                statuses[i].UpdateInfoFromDto(data.Response.Statuses[i]);
            }
        }

        /// <summary>
        /// Обновление аналогвых
        /// </summary>
        public async Task UpdateAnalogsInfo(List<TmAnalog> analogs)
        {
            if (analogs.Count == 0)
            {
                return;
            }

            var data = new TmInfoData
            {
                Request = new TmInfoRequest
                {
                    Analogs = string.Join(",", analogs.Select(s =>
                    {
                        return s.TmAddr.ToShortString();
                    }))
                }
            };

            await SendQuery(data);

            for (var i = 0; i < analogs.Count; i++)
            {
                analogs[i].UpdateInfoFromDto(data.Response.Analogs[i]);
            }
        }


        /// <summary>
        /// Sends the same address strings as UpdateTelemetry, but through TmValuesData, and applies
        /// the answers with UpdateValueFromDto. The models therefore take only the value part of
        /// each response entry.
        /// </summary>
        public async Task UpdateTelemetryValues(List<TmStatus> statuses, List<TmAnalog> analogs, List<TmAccum> accums)
        {
            if (statuses.Count == 0 && analogs.Count == 0 && accums.Count == 0)
            {
                return;
            }

            var data = new TmValuesData
            {
                Request = new TmValuesRequest
                {
                    Statuses = string.Join(",", statuses.Select(s =>
                    {
                        return s.TmAddr.ToShortString();
                    })),
                    Analogs = string.Join(",", analogs.Select(s =>
                    {
                        return s.TmAddr.ToShortString();
                    })),
                    Accums = string.Join(",", accums.Select(s =>
                    {
                        return s.TmAddr.ToShortString();
                    })),
                }
            };

            await SendQuery(data);

            for (var i = 0; i < statuses.Count; i++)
            {
                statuses[i].UpdateValueFromDto(data.Response.Statuses[i]);
            }

            for (var i = 0; i < analogs.Count; i++)
            {
                analogs[i].UpdateValueFromDto(data.Response.Analogs[i]);
            }

            for (var i = 0; i < accums.Count; i++)
            {
                accums[i].UpdateValueFromDto(data.Response.Accums[i]);
            }
        }

        /// <summary>
        /// Like UpdateTelemetryValues, but asks for the values recorded at the given time. The
        /// answers go through UpdateValueFromRetroDto instead of UpdateValueFromDto.
        /// </summary>
        public async Task UpdateTelemetryValuesFromRetro(List<TmStatus> statuses, List<TmAnalog> analogs, List<TmAccum> accums, DateTime time)
        {
            if (statuses.Count == 0 && analogs.Count == 0 && accums.Count == 0)
            {
                return;
            }

            var data = new TmValuesFromRetroData
            {
                Request = new TmValuesFromRetroRequest
                {
                    Statuses = string.Join(",", statuses.Select(s =>
                    {
                        return s.TmAddr.ToShortString();
                    })),
                    Analogs = string.Join(",", analogs.Select(s =>
                    {
                        return s.TmAddr.ToShortString();
                    })),
                    Accums = string.Join(",", accums.Select(s =>
                    {
                        return s.TmAddr.ToShortString();
                    })),
                    Time = time,
                }
            };

            await SendQuery(data);

            for (var i = 0; i < statuses.Count; i++)
            {
                statuses[i].UpdateValueFromRetroDto(data.Response.Statuses[i]);
            }

            for (var i = 0; i < analogs.Count; i++)
            {
                analogs[i].UpdateValueFromRetroDto(data.Response.Analogs[i]);
            }

            for (var i = 0; i < accums.Count; i++)
            {
                accums[i].UpdateValueFromRetroDto(data.Response.Accums[i]);
            }
        }


        /// <summary>
        /// Value refresh for statuses alone. It sends one TmValuesData query with only Statuses
        /// set, then applies Response.Statuses by position.
        /// </summary>
        public async Task UpdateStatusesValues(List<TmStatus> statuses)
        {
            if (statuses.Count == 0)
            {
                return;
            }

            var data = new TmValuesData
            {
                Request = new TmValuesRequest
                {
                    Statuses = string.Join(",", statuses.Select(s =>
                    {
                        return s.TmAddr.ToShortString();
                    }))
                }
            };

            await SendQuery(data);

            for (var i = 0; i < statuses.Count; i++)
            {
                statuses[i].UpdateValueFromDto(data.Response.Statuses[i]);
            }
        }

        /// <summary>
        /// Value refresh for analogs alone, built the same way as UpdateStatusesValues but for the
        /// Analogs field.
        /// </summary>
        public async Task UpdateAnalogsValues(List<TmAnalog> analogs)
        {
            if (analogs.Count == 0)
            {
                return;
            }

            var data = new TmValuesData
            {
                Request = new TmValuesRequest
                {
                    Analogs = string.Join(",", analogs.Select(s =>
                    {
                        return s.TmAddr.ToShortString();
                    }))
                }
            };

            await SendQuery(data);

            for (var i = 0; i < analogs.Count; i++)
            {
                analogs[i].UpdateValueFromDto(data.Response.Analogs[i]);
            }
        }


        /// <summary>
        /// Takes no arguments and returns every status class in the response, each turned into a
        /// client model by TmClassStatus.CreateFromDto in response order.
        /// </summary>
        public async Task<List<TmClassStatus>> GetTmStatusClasses()
        {
            var data = new TmStatusClassesData();

            await SendQuery(data);

            return data.Response.Classes.Select(TmClassStatus.CreateFromDto).ToList();
        }


        /// <summary>
        /// Analog counterpart of GetTmStatusClasses, mapping each returned class through
        /// TmClassAnalog.CreateFromDto.
        /// </summary>
        public async Task<List<TmClassAnalog>> GetTmAnalogClasses()
        {
            var data = new TmAnalogClassesData();

            await SendQuery(data);

            return data.Response.Classes.Select(TmClassAnalog.CreateFromDto).ToList();
        }
    }
    
}
