/*
 * Pairs a typed value with the error state inherited from GarratroResult. Constructors fill
 * Result, creating a new T when nothing is supplied, and then set or copy the error codes. Forward
 * unwraps the value, or throws GarratroException with a given code or with the stored one.
 * HasResult reports whether a value exists and, for list-like values, whether they contain any
 * element.
 */
using Newtonsoft.Json;

using Bradeto.Common.Extensions;

using System;
using System.Collections;

namespace Bradeto.Common
{
    public class SrxResult<T> : GarratroResult
    {
        public static T Forward(SrxResult<T> result, int ErrorCode)
        {
            if (!result.IsSuccess)
            {
                throw new GarratroException(ErrorCode);
            }

            return result.Result;
        }

        public static T Forward(SrxResult<T> result)
        {
            if (!result.IsSuccess)
            {
                throw new GarratroException(result.ErrorCode);
            }

            return result.Result;
        }

        public SrxResult() : this(true)
        {
        }

        /// <summary>
        /// T must have a public parameterless constructor, or Activator throws. The only exceptions
        /// are when createInstance is false or T is string, which has no such constructor. In those
        /// cases Result keeps default(T).
        /// </summary>
        public SrxResult(bool createInstance = true)
        {
            if (createInstance && typeof(T) != typeof(string))
            {
                this.Result = Activator.CreateInstance<T>();
            }
        }

        public SrxResult(T result)
        {
            this.Result = result == null ? Activator.CreateInstance<T>() : result;

            SetLastError(this.ErrorCode);
        }

        public SrxResult(T result, int ErrorCode = 0)
        {
            this.Result = result == null ? Activator.CreateInstance<T>() : result;

            SetLastError(ErrorCode);
        }

        public SrxResult(T result, GarratroResult sResult)
        {
            this.Result = result == null ? Activator.CreateInstance<T>() : result;

            SetErrors(sResult); // forward
        }

        /// <summary>
        /// The object from getResult is read dynamically. It must expose ErrorCode, ErrorStr,
        /// SubErrorCode, SubErrorStr and Result, or a runtime binder error is raised. The value
        /// that convertResult returns must be convertible to T at runtime.
        /// </summary>
        public SrxResult(Func<object> getResult, Func<object, object> convertResult)
        {
            dynamic result = getResult();
            this.ErrorCode = result.ErrorCode;
            this.ErrorStr = result.ErrorStr;

            this.SubErrorCode = result.SubErrorCode;
            this.SubErrorStr = result.SubErrorStr;

            this.Result = convertResult.Invoke(result.Result);
        }

        public override string ToString()
        {
            return JsonConvert.SerializeObject(this);
        }

        public virtual T Result { get; set; }

        /// <summary>
        /// T1 is not used. The errors are copied from the exception first, and then r is stored as
        /// given, even when it is null.
        /// </summary>
        public SrxResult<T> SetResult<T1>(GarratroException src, T r)
        {
            SetErrors(src);
            this.Result = r;
            return this;
        }

        public bool HasResult()
        {
            bool result = this.Result != null;

            // A value counts as a collection only when its type's full name contains "List". It
            // then counts only if it has at least one element. For example, an empty List<int>
            // gives false, while a non-empty int[] gives true merely because it is not null.
            if (result && this.Result.GetType().FullName.NxContains("List")) // Is Enumerable
            {
                IEnumerable enumerable = this.NxGetPropertyValue("Result") as IEnumerable;
                result = enumerable?.GetEnumerator()?.MoveNext() == true;
            }

            return result;
        }
    }
}
