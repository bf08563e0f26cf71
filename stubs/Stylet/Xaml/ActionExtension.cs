// Stand-in for Stylet's {s:Action} markup extension (Stylet is not served here). Used as a
// Command it gives an ICommand; used as an event handler it gives a delegate. Either way it calls
// the named method on the element's DataContext, passing the command parameter or the event
// arguments when the method takes one.
using System;
using System.Reflection;
using System.Windows;
using System.Windows.Input;
using System.Windows.Markup;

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

            public void Handle(object sender, EventArgs e) => Call(_element?.DataContext, _method, e);
        }

        internal static void Call(object target, string method, object argument)
        {
            MethodInfo info = target?.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public);
            if (info == null) return;
            info.Invoke(target, info.GetParameters().Length == 0 ? null : new[] { argument });
        }
    }

    public class ActionCommand : ICommand
    {
        private readonly FrameworkElement _element;
        private readonly string _method;

        public ActionCommand(FrameworkElement element, string method) { _element = element; _method = method; }

        public event EventHandler CanExecuteChanged { add { } remove { } }

        public bool CanExecute(object parameter) => true;

        public void Execute(object parameter) => ActionExtension.Call(_element?.DataContext, _method, parameter);
    }
}
