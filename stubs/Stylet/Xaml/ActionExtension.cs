// Stand-in for Stylet's {s:Action} markup extension (Stylet is not served here). Used as a
// Command it gives an ICommand; used as an event handler it gives a delegate. Either way it calls
// the named method on the element's DataContext, passing the command parameter or the event
// arguments when the method takes one, and the sender first when it takes two.
// As Stylet's action target, which rows and templates inherit from the view: where the element's
// DataContext has no such method, the nearest ancestor's (up to the window) that has it is called.
using System;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;

[assembly: XmlnsDefinition("https://github.com/canton7/Stylet", "Stylet.Xaml")]

namespace Stylet.Xaml
{
    public class ActionExtension : MarkupExtension
    {
        public ActionExtension() { }

        public ActionExtension(string method) { Method = method; }

        [ConstructorArgument("method")]
        public string Method { get; set; }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            var target = serviceProvider.GetService(typeof(IProvideValueTarget)) as IProvideValueTarget;
            var element = target?.TargetObject as FrameworkElement;
            Type handlerType = (target?.TargetProperty as EventInfo)?.EventHandlerType
                ?? (target?.TargetProperty as MethodInfo)?.GetParameters()[1].ParameterType;
            if (handlerType != null)
            {
                var invoker = new Invoker(element, Method);
                MethodInfo handle = typeof(Invoker).GetMethod(nameof(Invoker.Handle));
                return Delegate.CreateDelegate(handlerType, invoker, handle);
            }
            return new ActionCommand(element, Method);
        }

        private class Invoker
        {
            private readonly FrameworkElement _element;
            private readonly string _method;

            public Invoker(FrameworkElement element, string method) { _element = element; _method = method; }

            public void Handle(object sender, EventArgs e) => Call(Target(_element, _method), _method, e, sender);
        }

        internal static object Target(FrameworkElement element, string method)
        {
            for (DependencyObject node = element; node != null;
                 node = (node is Visual ? VisualTreeHelper.GetParent(node) : null) ?? LogicalTreeHelper.GetParent(node))
            {
                object context = (node as FrameworkElement)?.DataContext;
                if (context != null && context.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public).Any(m => m.Name == method))
                    return context;
            }
            return element?.DataContext;
        }

        internal static void Call(object target, string method, object argument, object sender = null)
        {
            // Of same-named overloads the one with the fewest parameters is called; a method may
            // take nothing, the argument, or the sender and the argument.
            MethodInfo info = target?.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public)
                .Where(m => m.Name == method && m.GetParameters().Length <= 2)
                .OrderBy(m => m.GetParameters().Length).FirstOrDefault();
            if (info == null) return;
            int count = info.GetParameters().Length;
            info.Invoke(target, count == 0 ? null : count == 1 ? new[] { argument } : new[] { sender, argument });
        }
    }

    public class ActionCommand : ICommand
    {
        private readonly FrameworkElement _element;
        private readonly string _method;

        public ActionCommand(FrameworkElement element, string method) { _element = element; _method = method; }

        public event EventHandler CanExecuteChanged { add { } remove { } }

        public bool CanExecute(object parameter) => true;

        public void Execute(object parameter) => ActionExtension.Call(ActionExtension.Target(_element, _method), _method, parameter);
    }
}
