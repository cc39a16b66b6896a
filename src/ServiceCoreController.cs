/*
 * Serves Web API endpoints that act on records in a named census project: locate records and stamp
 * them with an audit time, update given fields on one record, and read field values from one
 * record. Each action follows the same path: validate the request, get a trusted session for
 * request.UserName through SessionResources, open request.ProjectName on it, then build an
 * MqIssueManager over that session. Validation failures and exceptions are both reported as
 * UnknownError inside the OperationResult instead of being thrown.
 */
using Entities;
using Entities.Common;
using Entities.Request;
using Entities.Response;
using MqCenCore;
using MqUtilsNET;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Web.Http;

namespace ServiceCensusCore.Controllers
{
    public class ServiceCoreController : ApiController
    {
        /// <summary>
        /// Created once in the constructor but initialized per request against the current
        /// session's application object.
        /// </summary>
        private VNIssueFinder _recordFinder;
        /// <summary>
        /// Rebuilt in each action after the project is opened, so it wraps the session state of the
        /// current request.
        /// </summary>
        private MqIssueManager _recordManager;
        private SettingsManager _settingsManager;

        #region ResourceController
        public ServiceCoreController()
        {
            _recordFinder = new VNIssueFinder();
        }

        [HttpPost]
        [Route("Resources/FindRecordsByLocation")]
        
        public OperationResult<FindIdResponse> FindRecordsByLocation(FindIdRequest request)
        {
            OperationResult<FindIdResponse> _result = new OperationResult<FindIdResponse>();
            Dictionary<string, string> dictionary = new Dictionary<string, string>();
            try
            {
                if (request.Validate().IsOk)
                {
                    SessionResources.GetTrustedSession(request.UserName);
                    SessionResources.CensusSession.OpenProjectWithAPISession(request.ProjectName);
                    // finder
                    _recordFinder.Initialize(SessionResources.CensusSession.CenSessionApp);
                    // call find method
                    _result = _recordFinder.FindRecordByLocation(request);
                    _recordManager = new MqIssueManager(SessionResources.CensusSession);
                    // One timestamp, taken from the server's local clock and formatted with the
                    // current culture, is shared by all records found in one call.
                    dictionary.Add("LastAudit", DateTime.Now.ToString());
                    // update located record

                    foreach (var item in _result.Data.IdCollection)
                    {
                        _recordManager.UpdateRecord(item.ToString(), dictionary);
                    }
                }
                else
                {
                    _result.Result = false;
                    // Validate is run again here to obtain its messages for the error code.
                    _result.ErrorCodes = HelpersTools.GetErrorCode(ErrorId.UnknownError, request.Validate().Messages);
                }
            }
            catch (Exception ex)
            {
                _result.Result = false;
                _result.ErrorCodes = HelpersTools.GetErrorCode(ErrorId.UnknownError, ex.Message);
            }

            return _result;
        }


        /// <summary>
        /// Result is the boolean UpdateRecord returns for request.RecordId, with the request's
        /// field values wrapped in a FieldValueCollection.
        /// </summary>
        [HttpPost]
        [Route("Resources/UpdateFields")]
        public OperationResult UpdateFields(RecordFieldsRequest request)
        {
            OperationResult _result = new OperationResult();
            Dictionary<string, string> fields = new Dictionary<string, string>();
            FieldValueCollection _fieldValue = new FieldValueCollection();
            try
            {
                if (request.Validate().IsOk)
                {
                    SessionResources.GetTrustedSession(request.UserName);
                    SessionResources.CensusSession.OpenProjectWithAPISession(request.ProjectName);
                    _recordManager = new MqIssueManager(SessionResources.CensusSession);
                    _fieldValue.Add(request.fieldValues);
                    _result.Result = _recordManager.UpdateRecord(request.RecordId, _fieldValue);
                }
                else
                {
                    _result.Result = false;
                    _result.ErrorCodes = HelpersTools.GetErrorCode(ErrorId.UnknownError, request.Validate().Messages);
                }
            }
            catch (Exception ex)
            {
                _result.Result = false;
                _result.ErrorCodes = HelpersTools.GetErrorCode(ErrorId.UnknownError, ex.Message);
            }

            return _result;
        }

        /// <summary>
        /// Uses RecordFieldsRequest for a read: the same validation and session steps as
        /// UpdateFields, but the collection is only turned into an id string for GetInfo, whose
        /// string becomes Data.
        /// </summary>
        [HttpPost]
        [Route("Resources/GetConfigurationSettings")]
        public OperationResult<string> GetConfigurationSettings(RecordFieldsRequest request)
        {
           
            FieldValueCollection _fieldValue = new FieldValueCollection();
            OperationResult<string> _result = new OperationResult<string>();
            try
            {
                if (request.Validate().IsOk)
                {
                    SessionResources.GetTrustedSession(request.UserName);
                    SessionResources.CensusSession.OpenProjectWithAPISession(request.ProjectName);
                    _recordManager = new MqIssueManager(SessionResources.CensusSession);
                    _fieldValue.Add(request.fieldValues);
                    _result.Data = _recordManager.GetInfo(request.RecordId, _fieldValue.ToStringIDs());
                }
                else
                {
                    _result.Result = false;
                    _result.ErrorCodes = HelpersTools.GetErrorCode(ErrorId.UnknownError, request.Validate().Messages);
                }
            }
            catch (Exception ex)
            {
                // Validation and exceptions share one error id here, so the caller tells them
                // apart only by the message.
                _result.Result = false;
                _result.ErrorCodes = HelpersTools.GetErrorCode(ErrorId.UnknownError, ex.Message);
            }

            return _result;
        }
        #endregion
    }
}
