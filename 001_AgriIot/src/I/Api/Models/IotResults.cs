/*
 * Response envelopes for the server API. Most carry Status and Msg with a Result of a given shape:
 * a number, a string, one entity, an array, a list or one page of an array. ArrayData, VideoInit
 * and VideoToken use Code and Data instead. ApiResultStatus.Ok holds the Status value to compare a
 * reply against.
 */
using System.Collections.Generic;

namespace AgriIot.Api.Models
{
    public class Result
    {
        public int Status { get; set; }
        public string Msg { get; set; }
    }

    /// <summary>
    /// 应答的 Status 值
    /// </summary>
    public static class ApiResultStatus
    {
        /// <summary>
        /// A reply with Status 0 counts as success; any other value is left to the caller to treat
        /// as an error, with Msg giving the text.
        /// </summary>
        public const int Ok = 0;
    }

    public class ResultType
    {
        public int Status { get; set; }
        public string Msg { get; set; }

        public int Result { get; set; }
    }

    public class ResultString
    {
        public int Status { get; set; }
        public string Msg { get; set; }

        public string Result { get; set; }
    }

    public class EntityResult<T>
    {
        public int Status { get; set; }
        public string Msg { get; set; }

        public T Result { get; set; }
    }

    public class ArrayData<T>
    {
        public int Code { get; set; }
        public string Msg { get; set; }

        public T[] Data { get; set; }
    }

    public class VideoInit
    {
        public int Code { get; set; }
        public string Msg { get; set; }
    }

    public class VideoToken
    {
        public int Code { get; set; }
        public string Msg { get; set; }
        public VideoData Data { get; set; }
    }

    public class VideoData
    {
        public string accessToken { get; set; }
        public string expireTime { get; set; }
    }

    public class ArrayResult<T>
    {
        public int Status { get; set; }
        public string Msg { get; set; }

        public T[] Result { get; set; }
    }

    public class ListResult<T>
    {
        public int Status { get; set; }
        public string Msg { get; set; }
        /// <summary>
        /// Starts as an empty list, so Result is non-null unless something assigns null to it.
        /// </summary>
        public System.Collections.Generic.IList<T> Result { get; set; } = new List<T>();
    }

    public class PageResult<T>
    {
        public int Status { get; set; }
        public string Msg { get; set; }
        /// <summary>
        /// PageCount and RecordCount describe the whole result set, while Result holds only the
        /// records of the page returned.
        /// </summary>
        public int PageCount { get; set; }
        public int RecordCount { get; set; }
        public T[] Result { get; set; }
    }
}
