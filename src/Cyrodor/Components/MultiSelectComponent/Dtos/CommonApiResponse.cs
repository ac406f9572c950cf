/*
 * Wraps an API result in a generic envelope that is built through two static factories calling
 * protected constructors. Each factory-built instance gets a new GUID as RequestId, and Success
 * comes from whether ErrorMessage is blank, not from any status code.
 */
using System;
using System.Net;

namespace Cyrodor.Components.MultiSelectComponent.Dtos;

public class CommonApiResponse<T> where T : class
{

    /// <summary>
    /// RequestId stays null here, because only the protected constructors assign it; ErrorMessage
    /// is also null, so Success is true.
    /// </summary>
    public CommonApiResponse() { }
    /// <summary>
    /// A null or whitespace errorMessage gives Success true whatever statusCode is passed.
    /// </summary>
    public static CommonApiResponse<T> Create(HttpStatusCode statusCode, T result = null!, string? errorMessage = null!)
    {
        return new CommonApiResponse<T>(statusCode, result, errorMessage);
    }

    /// <summary>
    /// Any non-blank message makes Success false, with Data left null.
    /// </summary>
    public static CommonApiResponse<T> CreateError(string errorMessage)
    {
        return new CommonApiResponse<T>(errorMessage);
    }

    /// <summary>
    /// 获取接口版本
    /// </summary>
    public string Version => "1.2.3";

    /// <summary>
    /// 获取或设置响应码
    /// </summary>
    public int? Code { get; set; }

    /// <summary>
    /// 获取请求ID
    /// </summary>
    public string RequestId { get; }

    /// <summary>
    /// 获取或设置响应记录数
    /// </summary>
    public int Count { get; set; } = 0;

    /// <summary>
    /// 获取是否成功
    /// </summary>
    public bool Success => string.IsNullOrWhiteSpace(ErrorMessage);

    /// <summary>
    /// 获取或设置提示信息
    /// </summary>
    public string? ErrorMessage { get; set; }


    /// <summary>
    /// 获取或设置返回数据
    /// </summary>
    public T? Data { get; set; }

    /// <summary>
    /// 获取或设置返回list数据
    /// </summary>
    public int? ListData { get; set; }

    /// <summary>
    /// 获取或设置返回sum数据
    /// </summary>
    public int Sum { get; set; }

    protected CommonApiResponse(string errorMessage)
    {
        Count = 0;
        // A new GUID per construction gives each response its own RequestId.
        RequestId = System.Guid.NewGuid().ToString();
        Data = null;
        ErrorMessage = errorMessage;
    }

    protected CommonApiResponse(HttpStatusCode statusCode, T? data = default, string? errorMessage = null)
    {
        Count = 0;
        RequestId = Guid.NewGuid().ToString();
        Code = null;
        Data = data;
        ErrorMessage = errorMessage;
    }
}
