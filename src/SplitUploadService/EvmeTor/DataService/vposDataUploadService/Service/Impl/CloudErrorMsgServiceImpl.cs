using EvmeTor.Market.Common.Util;
using EvmeTor.DataService.vposDataUploadService.Model.BO;
using EvmeTor.DataService.vposDataUploadService.Repository;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data.Odbc;
using System.Linq;
using System.Threading.Tasks;
using EvmeTor.DataService.vposDataUploadService.Model.Entity;

//
//This class is used to handle, manage, and store 
//error messages thrown from the cloud service
//
//  Detail: After uploading information from the dcs system to the cloud, 
//  which may encounter different errors. 
//  The error information may be triggered by network issues or other reasons.
//  This class is mainly responsible for storing and sending these error messages to assist with subsequent issue resolution.
//
namespace EvmeTor.DataService.vposDataUploadService.Service.Impl
{
    public class CloudErrorMsgServiceImpl : CloudErrorMsgService
    {
        readonly String TAG = "CloudErrorMsgServiceImpl";

        ErrorMsgRepository errorMsgRepository = new ErrorMsgRepository();

        OutMsgBkupRepository outMsgBkupRepository = new OutMsgBkupRepository();

        public static readonly Dictionary<string, string> AliasAction = new Dictionary<string, string>()
        {
            { "I" , "INSERT" },
            { "U" , "UPDATE" },
            { "D" , "DELETE" },
        };

        /// <summary>
        /// Handles a list of upload responses by removing historical records, storing the errors and merging information for client transmission.
        /// </summary>
        /// <param name="uploadedResps">A list of UploadRespBo objects representing the upload responses to be processed.</param>
        /// <remarks>
        /// This method initiates asynchronous operations to remove old records, store the errors and send merged information to the client.
        /// It checks if the provided list is empty or null and prevents further processing if true.
        /// </remarks>
        public void OnProcessUploadedResponses(List<UploadRespBo> uploadedResps)
        {
            if (uploadedResps == null || uploadedResps.Count == 0)
            {
                Log.e(TAG, "Invalid upload reponse format from cloud.");
                return;
            }
            // The three steps run in parallel on the thread pool and the caller returns at once. A
            // failure in any step is only logged by the OnlyOnFaulted continuation and is never
            // rethrown.
            Task.Run(async () =>
            {
                // All three steps share one list. MergeInformation rewrites Msg only on "C" items,
                // and MarkUploadError reads Msg only on "E" items, so they never touch the same
                // element.
                Task task1 = Task.Run(() => RemoveHistoryRecord(uploadedResps));
                Task task2 = Task.Run(() => MergeInfoSend2Client(uploadedResps));
                Task task3 = Task.Run(() => MarkUploadError(uploadedResps));
                await Task.WhenAll(task1, task2, task3);
            }).ContinueWith(t => Log.e(TAG, "Failed to process the upload responses. " + t.Exception.GetBaseException().Message), TaskContinuationOptions.OnlyOnFaulted);
        }

        private void MergeInfoSend2Client(List<UploadRespBo> lst)
        {
            string jsonInfo = MergeInformation(lst);

            if (string.IsNullOrEmpty(jsonInfo))
            {
                return;
            }

            // Null means no callback was set through SetAfterMergeInfo; a false result from the
            // callback is not logged.
            bool? result = FnAfterMergeInfo?.Invoke(jsonInfo);
            if (result == null)
            {
                Log.i(TAG, "If the sending client function is not set up, the client may not receive the information.");
            }
        }

        private void MarkUploadError(List<UploadRespBo> lst)
        {
            // Only responses with status "E" become error rows; an empty result skips the database
            // call.
            List<CloudErrMsg> errMssages = lst.Where(it => it.Status == "E")
                .Select(it => new CloudErrMsg
                {
                    Id = null,
                    CreateTime = DateTime.Now,
                    ExecuteTime = it.UpdateTime,
                    Data = JSON.ToJSONString(it.OcData),
                    Status = it.Status,
                    Table = it.TableName,
                    CloudId = it.OcAid,
                    ErrMsg = it.Msg,
                }).ToList();

            if (errMssages.Count == 0)
            {
                return;
            }

            bool result = errorMsgRepository.AddAllErrorMessage(errMssages);

            if (!result)
            {
                Log.d(TAG, "Failed to save upload error to database.");
            }
        }

        private string MergeInformation(List<UploadRespBo> lst)
        {
            var merged = lst.Select(it =>
            {
                if (it.Status == "C")
                {
                    // Maps the one-letter action to its word, so "U" becomes "UPDATE"; a null or
                    // unknown action gives an empty Msg. The Select is lazy, so this change
                    // happens during serialisation.
                    it.Msg = it.Action != null && AliasAction.TryGetValue(it.Action, out var alias) ? alias : "";
                }
                return it;
            });

            return JSON.ToJSONString(merged);
        }

        private Func<string, bool> FnAfterMergeInfo = null;

        public void SetAfterMergeInfo(Func<string, bool> fn)
        {
            FnAfterMergeInfo = fn;
        }

        private void RemoveHistoryRecord(List<UploadRespBo> uploadedResps)
        {
            // Entries with null or empty OcData are skipped. Each remaining OcData must parse as a
            // JSON object with a requestUserId token, or the step throws. Distinct leaves one
            // delete per id.
            var userIds = uploadedResps.Where(it => !String.IsNullOrEmpty(Convert.ToString(it.OcData)))
                .Select(it =>
                {
                    var data = JObject.Parse(it.OcData.ToString());
                    return data.SelectToken("$.requestUserId").ToObject<String>();
                })
                .Distinct()
                .ToList();

            int result = outMsgBkupRepository.RemoveAllBkup(userIds);

            // Only a negative count counts as failure; deleting zero rows passes.
            if (result < 0)
            {
                Log.e(TAG, "Failed to remove history upload record from local database.");
                return;
            }
            
        }
    }
}
