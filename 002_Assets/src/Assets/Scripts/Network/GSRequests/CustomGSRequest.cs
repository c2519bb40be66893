/*
 * Turns a GameSparks log-event request into a typed response. Send runs BeforeRequest and then
 * sends the LogEventRequest that the subclass builds. In the reply handler it creates a fresh
 * response, fills it through the failure or success hook, and passes it to the callback if one was
 * given.
 */
using System;
using Client.Network.Responses;
using GameSparks.Api.Requests;
using GameSparks.Api.Responses;
using GameSparks.Core;
using UnityEngine;

namespace Assets.Scripts.Network.GSRequests
{
    abstract class CustomGSRequest<T> where T : Response
    {
        public void Send(Action<T> callback) 
        {
            BeforeRequest();

            CreateRequest().Send((gsResp) =>
            {
                T myResp = CreateResponse();
                if (gsResp.HasErrors)
                {
                    OnResponseFailed(gsResp, ref myResp);
                }
                else
                {
                    OnResponseSucceed(gsResp, ref myResp);
                }

                if (callback != null)
                    callback(myResp);
            });
        }

        protected virtual void OnResponseFailed(LogEventResponse gsResp, ref T myResp)
        {
            // The raw error JSON is stored on the response. A "timeout" error is logged as a
            // warning, and any other error, including one with no error type, is logged as an
            // error.
            string errorType = gsResp.Errors.GetString("error");
            myResp.error = gsResp.Errors.JSON;
            if (errorType != null && errorType.Equals("timeout"))
                Debug.LogWarning(gsResp.Errors.JSON);
            else
                Debug.LogError(gsResp.Errors.JSON);
        }

        protected virtual void BeforeRequest() {}

        protected abstract void OnResponseSucceed(LogEventResponse gsResp, ref T response);

        protected abstract LogEventRequest CreateRequest();

        protected abstract T CreateResponse();
    }
}
