/*
 * Finds the first type in a named assembly that implements a given interface and creates an
 * instance of it, loading that assembly only when the method is called. Both overloads scan types
 * in the order GetTypes returns them and stop at the first match. The first overload builds the
 * type with no arguments, and the second passes a service container to its constructor. Any
 * failure is published and yields null.
 */
using System;
using System.Reflection;
using System.ComponentModel.Design;


using RaltaRix.Diagnostics;

namespace RaltaRix.Server
{
    public static class DelayLoadAssemblyHelper
    {
        public static object GetServiceInstance(Type serviceType, string assemblyName)
        {
            object serviceInstance = null;

            try
            {
                Assembly assembly = System.Reflection.Assembly.Load(assemblyName);

                if (assembly != null)
                {
                    Type classType = null;

                    foreach (Type type in assembly.GetTypes())
                    {
                        foreach (Type interfaceType in type.GetInterfaces())
                        {
                            // Interfaces are matched by full name rather than by Type identity, so
                            // an interface with the same name loaded from another assembly still
                            // matches.
                            if (string.Equals(interfaceType.FullName, serviceType.FullName))
                            {
                                classType = type;
                                break;
                            }
                        }

                        if (classType != null)
                            break;
                    }

                    if (classType != null)
                    {
                        // The type needs a public parameterless constructor. If it has none, the
                        // call throws and the catch turns that into a null result.
                        serviceInstance = assembly.CreateInstance(classType.FullName);
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors from loading, scanning types (including a type that fails to load during
                // GetTypes) and construction all end here, and the method returns null.
                Diagnostic.PublishException(ex, null);
            }

            return serviceInstance;

        }

        public static object GetServiceInstance(Type serviceType, IServiceContainer serviceContainer, string assemblyName)
        {
            object serviceInstance = null;

            try
            {
                Assembly assembly = System.Reflection.Assembly.Load(assemblyName);

                if (assembly != null)
                {
                    Type classType = null;

                    foreach (Type type in assembly.GetTypes())
                    {
                        foreach (Type interfaceType in type.GetInterfaces())
                        {
                            if (string.Equals(interfaceType.FullName, serviceType.FullName))
                            {
                                classType = type;
                                break;
                            }
                        }

                        if (classType != null)
                            break;
                    }

                    if (classType != null)
                    {
                        // The implementing type must have a constructor that takes the container.
                        // Otherwise the catch publishes the error and null is returned.
                        serviceInstance = Activator.CreateInstance(classType, new Object[] { serviceContainer });
                    }
                }
            }
            catch (Exception ex)
            {
                Diagnostic.PublishException(ex, null);
            }

            return serviceInstance;

        }
    }
}
