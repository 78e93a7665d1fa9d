/*
 * Builds a uniform result envelope holding a string code, a message and an optional payload. Each
 * factory reads the code from the Description attribute of a ResultCode member and the default
 * message from its ResultMessage attribute, falling back to the member name when the attribute is
 * absent. IsSuccess compares Code against "0", the Description on ResultCode.Success.
 */
using System;
using System.ComponentModel;
using System.Reflection;

namespace EvmeTor.Security.Common
{
    public class CommResult<T>
    {
        public string Code { get; set; }
        public string Msg { get; set; }
        public T Data { get; set; }

        public static CommResult<T> Ok()
        {
            CommResult<T> commResult = new CommResult<T>();
            commResult.Code = CommResult<T>.GetCode<ResultCode>(ResultCode.Success);
            commResult.Msg = CommResult<T>.GetResultMessage<ResultCode>(ResultCode.Success);
            return commResult;
        }

        /// <summary>
        /// Same as Ok() but also attaches the payload, which may be null.
        /// </summary>
        public static CommResult<T> Ok(T data)
        {
            CommResult<T> commResult = new CommResult<T>();
            commResult.Code = CommResult<T>.GetCode<ResultCode>(ResultCode.Success);
            commResult.Msg = CommResult<T>.GetResultMessage<ResultCode>(ResultCode.Success);
            commResult.Data = data;
            return commResult;
        }

        public static CommResult<T> Fail(ResultCode resultCode)
        {
            CommResult<T> commResult = new CommResult<T>();
            commResult.Code = CommResult<T>.GetCode<ResultCode>(resultCode);
            commResult.Msg = CommResult<T>.GetResultMessage<ResultCode>(resultCode);
            return commResult;
        }

        /// <summary>
        /// Keeps the attribute code of resultCode but replaces its attribute message with
        /// customMsg.
        /// </summary>
        public static CommResult<T> Fail(ResultCode resultCode, string customMsg)
        {
            CommResult<T> commResult = new CommResult<T>();
            commResult.Code = CommResult<T>.GetCode<ResultCode>(resultCode);
            commResult.Msg = customMsg;
            return commResult;
        }

        /// <summary>
        /// Always reports CUSTOM_ERROR, so Code becomes "101" and Msg is the caller's text.
        /// </summary>
        public static CommResult<T> Fail(string msg)
        {
            CommResult<T> commResult = new CommResult<T>();
            commResult.Code = CommResult<T>.GetCode<ResultCode>(ResultCode.CUSTOM_ERROR);
            commResult.Msg = msg;
            return commResult;
        }

        private static string GetResultMessage<ResultCode>(ResultCode type)
        {
            // Looks up the enum field by its name; a value with no named member (such as a cast
            // integer) gives a null field, and Attribute.GetCustomAttribute then throws
            // ArgumentNullException.
            FieldInfo field = type.GetType().GetField(type.ToString());
            Attribute customAttribute = Attribute.GetCustomAttribute(field, typeof(ResultMessageAttribute));
            return customAttribute == null ? type.ToString() : ((ResultMessageAttribute)customAttribute).Description;
        }

        private static string GetCode<TYPE>(TYPE type)
        {
            // The code is the Description text, not the enum's numeric value: CUSTOM_ERROR is 99
            // but yields "101".
            FieldInfo field = type.GetType().GetField(type.ToString());
            Attribute customAttribute = Attribute.GetCustomAttribute(field, typeof(DescriptionAttribute));
            return customAttribute == null ? type.ToString() : ((DescriptionAttribute)customAttribute).Description;
        }

        public bool IsSuccess()
        {
            return "0".Equals(this.Code);
        }
    }
}
