/*
 * Command-line host that stands in for a web page using the ActiveX control. It first asks the
 * control for its scripting safety options on the control's own interface, then calls the one
 * method named by the first argument, passing the remaining arguments on. Whatever the method
 * returns, or the message of any exception it throws, goes to standard output. The exit code is 2
 * for bad usage, 1 for an exception and 0 otherwise.
 */
using System;
using EPMOfficeActiveX;

namespace Host
{
    // Does the web page's part: asks the control whether it may be scripted, then calls one of its methods.
    static class Program
    {
        static int Main(string[] args)
        {
            EPMOfficeActiveXControl control = new EPMOfficeActiveXControl();
            Guid iid = typeof(IEPMOfficeActiveXControl).GUID;
            int supported, enabled;
            // The safety query runs before the arguments are checked, so the options are printed
            // even when the usage message follows.
            control.GetInterfaceSafetyOptions(ref iid, out supported, out enabled);
            Console.WriteLine("Safety options: supported " + supported + ", enabled " + enabled);

            if (args.Length == 0)
            {
                Console.Error.WriteLine("usage: Host IsInterfaceInstalled|PushActionsByValue|PushActionsByRef|OpenReport|InitializeBOEContext arguments...");
                return 2;
            }

            // Every method takes its arguments from this fixed array of ten, so arguments not
            // given stay null and any past the tenth are dropped. For example, "Host
            // InitializeBOEContext Excel ctx" yields "Excel", "ctx" and eight nulls.
            string[] methodArgs = new string[10];
            // args has at least one element here, so the count is never negative.
            Array.Copy(args, 1, methodArgs, 0, Math.Min(args.Length - 1, methodArgs.Length));
            try
            {
                switch (args[0])
                {
                    case "IsInterfaceInstalled": Console.WriteLine(control.IsInterfaceInstalled(methodArgs[0])); break;
                    case "PushActionsByValue": Console.WriteLine(control.PushActionsByValue(methodArgs[0], methodArgs[1], methodArgs[2], methodArgs[3])); break;
                    case "PushActionsByRef": Console.WriteLine(control.PushActionsByRef(methodArgs[0], methodArgs[1], methodArgs[2], methodArgs[3])); break;
                    case "OpenReport": Console.WriteLine(control.OpenReport(methodArgs[0], methodArgs[1], methodArgs[2], methodArgs[3], methodArgs[4], methodArgs[5], methodArgs[6], methodArgs[7], methodArgs[8], methodArgs[9])); break;
                    case "InitializeBOEContext": Console.WriteLine(control.InitializeBOEContext(methodArgs[0], methodArgs[1])); break;
                    default: Console.Error.WriteLine("unknown method: " + args[0]); return 2;
                }
            }
            catch (Exception e)
            {
                // The message goes to standard output like a normal result, so a caller tells a
                // failure apart only by exit code 1.
                Console.WriteLine(e.Message);
                return 1;
            }
            return 0;
        }
    }
}
