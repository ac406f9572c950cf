/*
 * Checks that CommonApiResponse sets Success from how it was built: CreateError gives false and
 * keeps the message, and Create with OK gives true and keeps the data.
 */
using System.Net;
using Cyrodor.Components.MultiSelectComponent.Dtos;

namespace Cyrodor.Components.MultiSelectComponent.Tests;

public class CommonApiResponseTests
{
    [Fact]
    public void SuccessFollowsTheErrorMessage()
    {
        var error = CommonApiResponse<string>.CreateError("not found");
        var created = CommonApiResponse<string>.Create(HttpStatusCode.OK, "data");

        Assert.False(error.Success);
        Assert.Equal("not found", error.ErrorMessage);
        Assert.True(created.Success);
        Assert.Equal("data", created.Data);
    }
}
