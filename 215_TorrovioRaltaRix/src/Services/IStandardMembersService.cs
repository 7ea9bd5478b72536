/*
 * Exposes the standard members model and edits it per type: reading, adding and removing
 * properties, adding types and copying a standard type to a new type.
 */
using Torrovio.RaltaRix.Models;
using System;
using System.Collections.Generic;

namespace Torrovio.RaltaRix.Services;

public interface IStandardMembersService
{
    StandardMembersModel Model { get; }

    bool DefaultToStandardView { get; }

    IEnumerable<StandardPropertyModel> GetProperties(Type type);

    IEnumerable<StandardMethodModel> GetMethods(Type type);

    void AddProperty(Type type,
                     string propertyName);

    void RemoveProperty(Type type,
                        string propertyName);

    void AddType(Type newType);

    void CopyType(Type standardType,
                  Type newType);

}
