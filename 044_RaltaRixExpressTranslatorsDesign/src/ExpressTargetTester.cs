/*
 * Shows the methods and properties of a target interface in a tree and passes the selected member
 * to a member tester control. Initialize must run first: it fetches the component index and
 * solution services and gives the tester this class's callbacks, and SetTarget needs the index
 * service to build the control label. SetTarget collects members by walking the interface's base
 * chain and stores the component and interface, so the header checkbox can rebuild the list with
 * or without members of the root control-target interface. Clear and the hide/show helpers switch
 * between the member panes and a single prompt label.
 */
using RaltaRix.Adapters.Design;
using RaltaRix.CrossPlatform.Prototypes;
using RaltaRix.Design;

using RaltaRix.Solution;
using RaltaRix.Utils;
using RaltaRix.Utils.Extensions;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

namespace RaltaRix.ExpressTranslators.Design
{
    public partial class ExpressTargetTester : UserControl
    {
        private const string PROJECT_NOT_OPEN_ERROR = "No project is open";
 
        private const string NOT_DEBUGGING_ERROR = "Must be debugging to test a translator.";
        /// <summary>
        /// Last target given to SetTarget; together with mCurrentInterfaceType it lets the checkbox
        /// handler rebuild the list. Clear does not reset either field.
        /// </summary>
        private ComponentIdentity mCompId;
        private ISolutionService mSolutionService;
        private IComponentIndexService mComponentIndexService;
        private Type mCurrentInterfaceType;

        public ExpressTargetTester()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Must be called before SetTarget or Clear. It starts with only the prompt label visible
        /// and hands the tester the verify callback along with the test callbacks.
        /// </summary>
        public void Initialize(IServiceProvider serviceProvider)
        {
            if (serviceProvider == null)
            {
                throw new ArgumentNullException("serviceProvider");
            }

            mComponentIndexService = serviceProvider.GetService<IComponentIndexService>(true);
            mSolutionService = serviceProvider.GetService<ISolutionService>(true);

            HideAllButLblNoControlSelected();
            targetMemberTester.Initialize(serviceProvider, null, TestMethod, TestPropertySet, TestPropertyGet, VerifyCanTest);
            targetMemberTester.CanTest = true;
        }

        public void Clear()
        {
            memberList.SetMembers(null);
            targetMemberTester.MemberPrototype = null;
            targetMemberTester.CanTest = true;
            HideAllButLblNoControlSelected();
        }

        /// <summary>
        /// Rebuilds the member tree for an interface and shows the member panes, with methods
        /// listed before properties. Both argument checks run before any field is written, so a
        /// rejected call leaves the previous target stored.
        /// </summary>
        public void SetTarget(ComponentIdentity compId, Type targetInterfaceType)
        {
            if (ComponentIdentity.IsNullOrEmpty(compId))
            {
                throw new ArgumentNullException("compId");
            }
            else if (targetInterfaceType == null)
            {
                throw new ArgumentNullException("targetInterfaceType");
            }

            List<MemberPrototypeSlim> memberList = new List<MemberPrototypeSlim>();
            mCompId = compId;
            mCurrentInterfaceType = targetInterfaceType;

            // IsSpecialName drops compiler-made members such as property get_/set_ accessors,
            // which would otherwise show up a second time as methods next to their property.
            foreach (MethodInfo methodInfo in GetInterfaceMethods(mCurrentInterfaceType, checkBoxExtendedMethodList.Checked))
            {
                if (!methodInfo.IsSpecialName)
                {
                    memberList.Add(MemberPrototypeHelper.GetMemberPrototypeSlim(methodInfo));
                }
            }

            foreach (PropertyInfo propInfo in GetInterfaceProperties(mCurrentInterfaceType, checkBoxExtendedMethodList.Checked))
            {
                if (!propInfo.IsSpecialName)
                {
                    memberList.Add(MemberPrototypeHelper.GetMemberPrototypeSlim(propInfo));
                }
            }

            ShowAllButLblNoControlSelected();
            this.memberList.SetMembers(memberList);
            // The label combines the design component's name with the instance's ToString text up
            // to its first '['. An instance that prints as "Grid[3]" under a component named
            // "MainWin" gives "Control: MainWin.Grid".
            string instanceType = mComponentIndexService.GetInstance(compId).ToString();
            instanceType = instanceType.Substring(0, instanceType.IndexOf("["));
            string adapterControlName = HierarchyHelper.GetDesignComponentForInstance(mComponentIndexService.GetInstance(compId)).Name;
            lblControlName.Text = "Control: " + adapterControlName + "." + instanceType;
        }

        /// <summary>
        /// Returns a new list on each call, holding only the member tree.
        /// </summary>
        public IList<Control> GetExcludedControls()
        {
            return new List<Control>(new Control[] { memberList });
        }

        private void memberList_AfterSelect(object sender, TreeViewEventArgs e)
        {
            targetMemberTester.MemberPrototype = memberList.SelectedPrototype;
        }

        private object TestMethod(MethodPrototypeSlim methodPrototype, object[] parameters)
        {
            return null;
        }

        private void TestPropertySet(PropertyPrototypeSlim propertyPrototype, object value)
        {
        }

        private object TestPropertyGet(PropertyPrototypeSlim propertyPrototype)
        {
            return null;
        }

        /// <summary>
        /// Callback given to the tester in Initialize. It returns false with a message when no
        /// project is open or the open project is not debugging. Otherwise it returns true with an
        /// empty message.
        /// </summary>
        private bool VerifyCanTest(out string message)
        {
            IProject project = mSolutionService.Solution.CurrentProject;

            if (project == null)
            {
                message = PROJECT_NOT_OPEN_ERROR;
                return false;
            }
            else if (!project.IsDebugging)
            {
                message = NOT_DEBUGGING_ERROR;
                return false;
            }

            message = string.Empty;
            return true;
        }

        /// <summary>
        /// Collects the public instance methods declared on the interface, then recurses into its
        /// first base interface, and stops at the interface whose full name is
        /// RaltaRix.Adapters.Targets.IControlTarget. That root interface's own methods are added
        /// only when getExtendedMethodList is true. Union keeps each MethodInfo once. For IGrid
        /// deriving from IControlTarget with the box unchecked, the result is just IGrid's declared
        /// methods.
        /// </summary>
        private List<MethodInfo> GetInterfaceMethods(Type currentInterfaceType, bool getExtendedMethodList)
        {
            if (currentInterfaceType.FullName.Equals("RaltaRix.Adapters.Targets.IControlTarget"))
            {
                if (getExtendedMethodList)
                {
                    return new List<MethodInfo>(currentInterfaceType.GetMethods(BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.Instance));
                }

                return new List<MethodInfo>();
            }

            List<MethodInfo> methodList = new List<MethodInfo>(currentInterfaceType.GetMethods(BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.Instance));
            Type baseInterfaceType = currentInterfaceType.GetInterfaces()[0];
       
            return methodList.Union<MethodInfo>(GetInterfaceMethods(baseInterfaceType, getExtendedMethodList)).ToList<MethodInfo>();

        }

        /// <summary>
        /// Same walk as GetInterfaceMethods but for properties. The flag likewise decides whether
        /// the root interface's own properties join the list.
        /// </summary>
        private List<PropertyInfo> GetInterfaceProperties(Type currentInterfaceType, bool getExtendedMethodList)
        {
            if (currentInterfaceType.FullName.Equals("RaltaRix.Adapters.Targets.IControlTarget"))
            {
                if (getExtendedMethodList)
                {
                    return new List<PropertyInfo>(currentInterfaceType.GetProperties(BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.Instance));
                }

                return new List<PropertyInfo>();
            }

            List<PropertyInfo> propertyList = new List<PropertyInfo>(currentInterfaceType.GetProperties(BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.Instance));
            Type baseInterfaceType = currentInterfaceType.GetInterfaces()[0];

            return propertyList.Union(GetInterfaceProperties(baseInterfaceType, getExtendedMethodList)).ToList<PropertyInfo>();
        }

        #region Hide/Show

        private void HideAllButLblNoControlSelected()
        {
            lblControlName.Hide();
            checkBoxExtendedMethodList.Hide();
            memberList.Hide();
            targetMemberTester.Hide();
            lblNoControlSelected.Show();
        }

        private void ShowAllButLblNoControlSelected()
        {
            lblControlName.Show();
            checkBoxExtendedMethodList.Show();
            memberList.Show();
            targetMemberTester.Show();
            lblNoControlSelected.Hide();
        }

        /// <summary>
        /// Rebuilds the list for the stored target so the base-member setting takes effect at once.
        /// Before any SetTarget call it does nothing.
        /// </summary>
        private void checkBoxExtendedMethodList_CheckedChanged(object sender, EventArgs e)
        {
            if (mCompId != null && mCurrentInterfaceType != null)
            {
                SetTarget(mCompId, mCurrentInterfaceType);
            }

        }

        #endregion Hide/Show

        #region IDisposable Members

        /// <summary>
        /// Disposes the designer components and drops the solution service reference before the
        /// base class disposes.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            if (disposing)
            {
                mSolutionService = null;
            }

            base.Dispose(disposing);
        }

        #endregion IDisposable Members

    }
}
