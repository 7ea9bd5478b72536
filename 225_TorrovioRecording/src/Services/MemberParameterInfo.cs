/*
 * Answers whether a recorded member takes input and lists the ParameterInfo objects for it,
 * treating methods by their own parameters and properties by their setter.
 */
using Torrovio.Recording.Shared.Models;
using Torrovio.Studio.Shared.Extensions;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Torrovio.Recording.Services
{
  internal class MemberParameterInfo
  {
    public bool HasParameters(MemberData memberData)
    {
      if (memberData == null)
        return false;

      if (memberData.MemberInfo.MemberType == MemberTypes.Method)
      {
        var mi = memberData.MemberInfo as MethodInfo;
        return mi.GetParameters().Any();
      }

      return memberData.MemberUsage.In(MemberUsage.PropertySet, MemberUsage.PropertyGet);
    }

    public List<ParameterInfo> GetParameters(MemberData memberData)
    {
      if (memberData == null)
        return new List<ParameterInfo>();

      if (memberData.MemberInfo.MemberType == MemberTypes.Method)
      {
        var mi = memberData.MemberInfo as MethodInfo;
        return mi.GetParameters().ToList();
      }
      else if (memberData.MemberUsage.In(MemberUsage.PropertySet, MemberUsage.PropertyGet))
      {
        // GetSetMethod() without arguments returns only a public setter, so a read-only property
        // or one with a non-public setter yields an empty list, while an ordinary setter yields
        // its single value parameter.
        var mi = (memberData.MemberInfo as PropertyInfo)?.GetSetMethod();
        return mi?.GetParameters().ToList() ?? new List<ParameterInfo>();
      }

      return [];
    }
  }
}
