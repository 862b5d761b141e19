/*
 * Represents one automation step as a set of optional sub-configurations, one per action kind:
 * cookie checks, click, script, CSS injection, navigation, keys, input value and waits. Each is
 * null until assigned. Four action properties share the AutomationStepCookie type, so the property
 * that holds an instance, not its type, tells which cookie action it is. Two flags travel with
 * every step, and the constructor sets both of them.
 */
namespace GarmeVan.Configuration
{
    public class AutomationStepConfig
    {
        /// <summary>
        /// CheckCookieExists, CheckCookieValue, DeleteCookie and SetCookie are separate fields of
        /// one type. The same instance can be assigned to more than one of them, and nothing here
        /// prevents that.
        /// </summary>
        private AutomationStepCookie checkCookieExists;
        private AutomationStepCookie checkCookieValue;
        private AutomationStepClick click;
        private AutomationStepCookie deleteCookie;
        private AutomationStepExecuteScript executeScript;
        /// <summary>
        /// The constructor starts this at true, unlike the bool default of false, so a step built
        /// without setting it carries true.
        /// </summary>
        private bool expectedStepResult;
        /// <summary>
        /// The constructor sets this to false, which matches the bool default. The assignment only
        /// makes the starting value explicit.
        /// </summary>
        private bool ignoreStepResult;
        private AutomationStepInjectCss injectCss;
        private AutomationStepNavigate navigate;
        private AutomationStepSendKeys sendKeys;
        private AutomationStepCookie setCookie;
        private AutomationStepSetInputValue setInputValue;
        private AutomationStepWait wait;
        private AutomationStepWaitForDomElement waitForDomElement;

        /// <summary>
        /// Only the two flags are initialised here. Every action field stays null, so a new step
        /// carries no action until one is assigned.
        /// </summary>
        public AutomationStepConfig()
        {
            IgnoreStepResult = false;
            ExpectedStepResult = true;
        }

        /// <summary>
        /// The class does not require exactly one action property to be set; several of them, or
        /// none, can be non-null at the same time.
        /// </summary>
        public AutomationStepCookie CheckCookieExists
        {
            get
            {
                return checkCookieExists;
            }
            set
            {
                checkCookieExists = value;
            }
        }

        public AutomationStepCookie CheckCookieValue
        {
            get
            {
                return checkCookieValue;
            }
            set
            {
                checkCookieValue = value;
            }
        }

        public AutomationStepClick Click
        {
            get
            {
                return click;
            }
            set
            {
                click = value;
            }
        }

        public AutomationStepCookie DeleteCookie
        {
            get
            {
                return deleteCookie;
            }
            set
            {
                deleteCookie = value;
            }
        }

        public AutomationStepExecuteScript ExecuteScript
        {
            get
            {
                return executeScript;
            }
            set
            {
                executeScript = value;
            }
        }

        public bool ExpectedStepResult
        {
            get
            {
                return expectedStepResult;
            }
            set
            {
                expectedStepResult = value;
            }
        }

        public bool IgnoreStepResult
        {
            get
            {
                return ignoreStepResult;
            }
            set
            {
                ignoreStepResult = value;
            }
        }

        public AutomationStepInjectCss InjectCss
        {
            get
            {
                return injectCss;
            }
            set
            {
                injectCss = value;
            }
        }

        public AutomationStepNavigate Navigate
        {
            get
            {
                return navigate;
            }
            set
            {
                navigate = value;
            }
        }

        public AutomationStepSendKeys SendKeys
        {
            get
            {
                return sendKeys;
            }
            set
            {
                sendKeys = value;
            }
        }

        public AutomationStepCookie SetCookie
        {
            get
            {
                return setCookie;
            }
            set
            {
                setCookie = value;
            }
        }

        public AutomationStepSetInputValue SetInputValue
        {
            get
            {
                return setInputValue;
            }
            set
            {
                setInputValue = value;
            }
        }

        public AutomationStepWait Wait
        {
            get
            {
                return wait;
            }
            set
            {
                wait = value;
            }
        }

        public AutomationStepWaitForDomElement WaitForDomElement
        {
            get
            {
                return waitForDomElement;
            }
            set
            {
                waitForDomElement = value;
            }
        }
    }
}
