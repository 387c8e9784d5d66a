/*
 * Turns broker ResponseBody objects into typed MILATRAResult values and hands them to caller
 * callbacks. Each HandleResponse overload builds the result from the response, sets Content only
 * when IsSuccess is true, reads primitives with GetResult and builds MILATRAObject subclasses
 * through reflection, then invokes the callback if it is not null. List and dictionary overloads
 * map each element through the same reflective constructor, and the NotSupported helpers skip the
 * response entirely.
 */
namespace MidaVex.API {
    using System;
    using System.Linq;
    using System.Collections.Generic;
    using System.Reflection;
    using MidaVex.Core;
    using static MidaVex.Core.RawResult;
    internal static class ResultUtil {
        /// <summary>
        /// No Content is set here; the callback only sees the status carried by the response.
        /// </summary>
        public static void HandleResponse(this MILATRAResultCallback callback, ResponseBody response) {
            var result = new MILATRAResult(response);

            callback?.Invoke(result);
        }

        public static void HandleResponse(this MILATRAResultCallback<int> callback, ResponseBody response) {
            var result = new MILATRAResult<int>(response);

            // On failure Content is left at its default, so callers should check IsSuccess before
            // reading it.
            if (result.IsSuccess) {
                result.Content = response.GetResult<int>();
            }

            callback?.Invoke(result);
        }

        public static void HandleResponse(this MILATRAResultCallback<string> callback, ResponseBody response) {
            var result = new MILATRAResult<string>(response);

            if (result.IsSuccess) {
                result.Content = response.GetResult<string>();
            }

            callback?.Invoke(result);
        }

        public static void HandleResponse(this MILATRAResultCallback<bool> callback, ResponseBody response) {
            var result = new MILATRAResult<bool>(response);

            if (result.IsSuccess) {
                result.Content = response.GetResult<bool>();
            }

            callback?.Invoke(result);
        }

        public static void HandleResponse<T>(this MILATRAResultCallback<T> callback, ResponseBody response) where T : MILATRAObject {
            var result = new MILATRAResult<T>(response);

            if (result.IsSuccess) {
                result.Content = CreateInstanceRegardlessAccessModifier<T>(response.RawResult);
            }

            callback?.Invoke(result);
        }
        
        /// <summary>
        /// Unlike HandleResponse, the payload is parsed even when the call failed, so a failure
        /// response can still carry data in Content.
        /// </summary>
        public static void HandleResponseIgnoreResult<T>(this MILATRAResultCallback<T> callback, ResponseBody response) where T : MILATRAObject {
            var result = new MILATRAResult<T>(response);
            
            result.Content = CreateInstanceRegardlessAccessModifier<T>(response.RawResult);
            
            callback?.Invoke(result);
        }

        public static void HandleResponse<T>(this MILATRAResultCallback<List<T>> callback, ResponseBody response) where T : MILATRAObject {
            var result = new MILATRAResult<List<T>>(response);

            if (result.IsSuccess) {
                // A successful response whose RawResult is not a List of objects leaves Content
                // unset rather than an empty list.
                if (response.RawResult is List<object> contents) {
                    result.Content = contents.ToInstances<T>();
                }
            }

            callback?.Invoke(result);
        }

        public static void HandleResponse<T>(this MILATRAResultCallback<Dictionary<string, T>> callback, ResponseBody response) where T : MILATRAObject {
            var result = new MILATRAResult<Dictionary<string, T>>(response);

            if (result.IsSuccess) {
                // A missing or non-dictionary payload yields an empty dictionary, so Content is
                // never null on success here.
                var contents = response.RawResult as Dictionary<string, object> ?? new Dictionary<string, object>();
                // Keys are copied as they are; a value whose construction fails is stored as null
                // under its key.
                result.Content = contents.ToDictionary(source => source.Key, source => CreateInstanceRegardlessAccessModifier<T>(source.Value));
            }

            callback?.Invoke(result);
        }

        public static void HandleNotSupported(this MILATRAResultCallback callback) {
            // The response is never consulted; the result comes only from
            // CreateNotSupportedResult.
            var result = MILATRAResult.CreateNotSupportedResult();

            callback?.Invoke(result);
        }

        public static void HandleNotSupported<T>(this MILATRAResultCallback<T> callback) {
            var result = MILATRAResult<T>.CreateNotSupportedResult();

            callback?.Invoke(result);
        }

        /// <summary>
        /// The output keeps one entry per source item in the same order, with null for any item
        /// that failed to construct.
        /// </summary>
        public static List<T> ToInstances<T>(this List<object> source) where T : MILATRAObject {
            var instances = new List<T>();
            foreach (var package in source) {
                instances.Add(CreateInstanceRegardlessAccessModifier<T>(package));
            }

            return instances;
        }

        private static T CreateInstanceRegardlessAccessModifier<T>(object obj) where T : MILATRAObject {
            try {
                const BindingFlags bindingFlags = BindingFlags.Instance | BindingFlags.Public |
                                                  BindingFlags.NonPublic;
                // The dictionary is passed as the only constructor argument, so T needs a
                // constructor taking one dictionary; the non-public flag lets internal
                // constructors such as MILATRAAccountInfo's be found. A non-dictionary payload becomes
                // an empty dictionary.
                var instance = (T) Activator.CreateInstance(typeof(T), bindingFlags, null, new object[] {
                    obj as Dictionary<string, object> ?? new Dictionary<string, object>()
                }, null);

                return instance;
            } catch (Exception e) {
                // Any construction failure is logged and turned into null instead of propagating,
                // so the caller's callback still runs.
                GameLog.Exception(e);
                return default;
            }
        }
    }
}
