/*
 * Builds a design-time decision block for a boolean connectable. Initialize passes the
 * ConnectableBoolDecision type to the DecisionBlock base, looks up its DoWork method, Input
 * property and SolvedTrue and SolvedFalse events by reflection, and turns them into ports before
 * laying the block out. TruePort and FalsePort expose the two outcome ports held in base fields.
 * GetStaticValueInfo reports a fixed, unedited bool value of true for the inspector grid. The
 * IObjectPosition members forward the block's bounds straight to the base layout properties.
 */
using System;
using System.Reflection;
using RaltaRix.Automation.Design.ConnectionBlocks;
using DecisionBlock=RaltaRix.Automation.Design.ConnectionBlocks.DecisionBlock;

namespace RaltaRix.Automation.Design
{
  /// <summary>
  /// Used to indicate a Decision on a boolean value.  Returns true when the <see cref="IExecutableConnectable"/> returns a value of true.
  /// Unlike other IConnectableHost, this type omits exposing the <see cref="ConnectionBlockHostIdAttribute"/> and makes this host
  /// instance unavailable to users in the Host Blocks collection editor.
  /// </summary>
  /// <seealso cref="ConnectionBlockHost"/>
  public class BoolDecisionBlock : DecisionBlock, IComparisonBlock, RaltaRix.Serialization.ICustomSerialization, IObjectPosition
  {
    #region Methods
    /// <summary>
    /// Initializes an <see cref="IConnectionBlockHost"/> instance with the given arguments.
    /// </summary>
    /// <param name="connectableHost">
    /// The <see cref="RaltaRix.Automation.Design.IConnectableHost"/> instance to create the IConnectionBlock for.
    /// </param>
    /// <param name="serviceProvider">
    /// The <see cref="IServiceProvider"/> to use when creating the host.
    /// </param>
    /// <param name="initialCreate">
    /// Whether the instance is being created for the first time.
    /// </param>
    public override void Initialize(IConnectableHost connectableHost, IServiceProvider serviceProvider, bool initialCreate)
    {
      Type type = typeof(ConnectableBoolDecision);
      // InitHost runs before the reflection lookups and CreatePorts, so the host is set up for
      // this type before any ports are attached to it.
      base.InitHost(connectableHost, serviceProvider, type, initialCreate);
      // These lookups match by name only, with the default public binding, so they depend on
      // ConnectableBoolDecision keeping a public DoWork method, Input property and SolvedTrue and
      // SolvedFalse events; GetMethod throws AmbiguousMatchException if DoWork is overloaded.
      MethodInfo doWork = type.GetMethod("DoWork");
      PropertyInfo input = type.GetProperty("Input");
      EventInfo solvedTrue = type.GetEvent("SolvedTrue");
      EventInfo solvedFalse = type.GetEvent("SolvedFalse");
      // The work method and input come first, then the outcome events in true-then-false order.
      base.CreatePorts(doWork, input, solvedTrue, solvedFalse);      
      this.LayoutObjects();
      this.LayoutChildren(null);
    }

    /// <summary>
    /// Gets the port associated with the true outcome.
    /// </summary>
    public IConnectionPort TruePort
    {
      get
      {
        // Returns the base's mTruePort field unchanged; FalsePort below does the same with
        // mFalsePort.
        return mTruePort;
      }
    }

    /// <summary>
    /// Gets the port associated with the false outcome.
    /// </summary>
    public IConnectionPort FalsePort
    {
      get
      {
        return mFalsePort;
      }
    }

    /// <summary>
    /// Exposed so that the IConnectableInspector property grid will accomodate possible static Connectables.
    /// </summary>
    /// <param name="edited">Whether the Static instance has been edited.</param>
    /// <param name="typeToEdit">The type of TypeConverter to create.</param>
    /// <param name="value">The static value.</param>
    public void GetStaticValueInfo(out bool edited, out Type typeToEdit, out object value)
    {
      // All three out values are constant: the value is never reported as edited, the editor type
      // is always bool and the value is always true, whatever the block's state.
      edited = false; // was not edited.
      typeToEdit = typeof(bool);
      value = true;
    }

    /// <summary>
    /// Exposed so that the IConnectableInspector property grid will accomodate possible static Connectables.
    /// </summary>
    /// <param name="compareValue">The value to compare.</param>
    public void SetCompareValue(object compareValue)
    {}
    #endregion

    #region IObjectPosition Support
    /// <summary>
    /// Each IObjectPosition member is an explicit implementation that forwards get and set to the
    /// matching base property, so callers reach it only through an IObjectPosition reference and
    /// see the same bounds the base uses.
    /// </summary>
    float IObjectPosition.Left
    {
      get
      {
        return base.Left;
      }
      set
      {
        base.Left = value;
      }
    }

    float IObjectPosition.Top
    {
      get
      {
        return base.Top;
      }
      set
      {
        base.Top = value;
      }
    }

    float IObjectPosition.Right
    {
      get
      {
        return base.Right;
      }
      set
      {
        base.Right = value;
      }
    }

    float IObjectPosition.Bottom
    {
      get
      {
        return base.Bottom;
      }
      set
      {
        base.Bottom = value;
      }
    }

    float IObjectPosition.Width
    {
      get
      {
        return base.Width;
      }
      set
      {
        base.Width = value;
      }
    }

    float IObjectPosition.Height
    {
      get
      {
        return base.Height;
      }
      set
      {
        base.Height = value;
      }
    }
    #endregion
  }
}
