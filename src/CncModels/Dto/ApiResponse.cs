using System.Collections.Generic;

namespace CncModels.Dto
{
    /// <summary>
    /// Envelope of every answer: Code 200 on success, a business or error code otherwise.
    /// </summary>
    public class ApiResponse<T>
    {
        public int Code { get; set; }
        public string Message { get; set; }
        public T Data { get; set; }

        public static ApiResponse<T> Success(T data = default) => new ApiResponse<T> { Code = 200, Message = "success", Data = data };

        public static ApiResponse<T> Fail(int code, string message) => new ApiResponse<T> { Code = code, Message = message };
    }

    public class PagedResult<T>
    {
        public List<T> Items { get; set; } = new List<T>();
        public long Total { get; set; }
        public int Page { get; set; }
        public int PageSize { get; set; }
    }

    /// <summary>批量删除请求</summary>
    public class BatchDeleteRequest
    {
        public List<int> Ids { get; set; } = new List<int>();
    }

    /// <summary>Paging fields shared by the list queries.</summary>
    public class PageQuery
    {
        public int Page { get; set; } = 1;
        public int PageSize { get; set; } = 20;
    }
}
