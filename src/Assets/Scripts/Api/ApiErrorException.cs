/*
 * Wraps an API error payload of any shape. A code and message are read only when the payload is a
 * string-keyed dictionary, and each is null otherwise. ToString serializes the whole payload as
 * JSON.
 */
using System;
using MiniJSON;
using System.Collections.Generic;

public class ApiErrorException : Exception
{
    private object error;

    public ApiErrorException(object error)
    {
        this.error = error;
    }

    public object Error
    {
        get { return this.error; }
    }

    public int? GetCode()
    {
        var dic = this.error as Dictionary<string, object>;
        if (dic != null)
        {
            return dic.GetInt("code");
        }
        return null;
    }

    public string GetMessage()
    {
        var dic = this.error as Dictionary<string, object>;
        if (dic != null)
        {
            return dic.GetString("message");
        }
        return null;
    }

    public override string ToString()
    {
        return Json.Serialize(this.error);
    }
}
