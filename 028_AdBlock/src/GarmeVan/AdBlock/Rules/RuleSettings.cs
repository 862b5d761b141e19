/*
 * Turns the option part of a filter rule, a comma-separated string such as
 * "script,~third-party,domain=a|~b", into fields, then tests block and content-filter requests
 * against them. The constructor cuts out each option name and passes it, with a shared cursor into
 * the string, to a ValueParser taken from a static table. That parser reads any value, moves the
 * cursor and stores the result through a delegate. Matching checks popup, third-party, resource
 * type, page domain and site key in turn, and the first failing check rejects the request.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using JetBrains.Annotations;
using GarmeVan.Adblock.ValueParsers;

namespace GarmeVan.Adblock.Rules
{
	public class RuleSettings
	{
		/// <summary>
		/// Maps option names, matched case-sensitively, to a parser and a delegate that stores its
		/// result. Flag parsers see the full key, so "~popup" stores Exclude and "popup" stores
		/// Include. "document" sets the Document field, not a resource type.
		/// </summary>
		private static readonly Dictionary<string, ValueParser> _valueParsers = new Dictionary<string, ValueParser>
		{
			{
				"third-party",
				new ExcludeIncludeOptionValueParser(delegate(RuleSettings r, ExcludeIncludeOption o)
				{
					r.ThirdParty = o;
				})
			},
			{
				"~third-party",
				new ExcludeIncludeOptionValueParser(delegate(RuleSettings r, ExcludeIncludeOption o)
				{
					r.ThirdParty = o;
				})
			},
			{
				"script",
				new ExcludeIncludeOptionValueParser(delegate(RuleSettings r, ExcludeIncludeOption o)
				{
					r.Resources.Script = o;
				})
			},
			{
				"image",
				new ExcludeIncludeOptionValueParser(delegate(RuleSettings r, ExcludeIncludeOption o)
				{
					r.Resources.Image = o;
				})
			},
			{
				"stylesheet",
				new ExcludeIncludeOptionValueParser(delegate(RuleSettings r, ExcludeIncludeOption o)
				{
					r.Resources.StyleSheet = o;
				})
			},
			{
				"object",
				new ExcludeIncludeOptionValueParser(delegate(RuleSettings r, ExcludeIncludeOption o)
				{
					r.Resources.Object = o;
				})
			},
			{
				"xmlhttprequest",
				new ExcludeIncludeOptionValueParser(delegate(RuleSettings r, ExcludeIncludeOption o)
				{
					r.Resources.XmlHttpRequest = o;
				})
			},
			{
				"~xmlhttprequest",
				new ExcludeIncludeOptionValueParser(delegate(RuleSettings r, ExcludeIncludeOption o)
				{
					r.Resources.XmlHttpRequest = o;
				})
			},
			{
				"document",
				new ExcludeIncludeOptionValueParser(delegate(RuleSettings r, ExcludeIncludeOption o)
				{
					r.Document = o;
				})
			},
			{
				"subdocument",
				new ExcludeIncludeOptionValueParser(delegate(RuleSettings r, ExcludeIncludeOption o)
				{
					r.Resources.SubDocument = o;
				})
			},
			{
				"ping",
				new ExcludeIncludeOptionValueParser(delegate(RuleSettings r, ExcludeIncludeOption o)
				{
					r.Resources.Ping = o;
				})
			},
			{
				"websocket",
				new ExcludeIncludeOptionValueParser(delegate(RuleSettings r, ExcludeIncludeOption o)
				{
					r.Resources.Websocket = o;
				})
			},
			{
				"~websocket",
				new ExcludeIncludeOptionValueParser(delegate(RuleSettings r, ExcludeIncludeOption o)
				{
					r.Resources.Websocket = o;
				})
			},
			{
				"webrtc",
				new ExcludeIncludeOptionValueParser(delegate(RuleSettings r, ExcludeIncludeOption o)
				{
					r.Resources.WebRTC = o;
				})
			},
			{
				"~webrtc",
				new ExcludeIncludeOptionValueParser(delegate(RuleSettings r, ExcludeIncludeOption o)
				{
					r.Resources.WebRTC = o;
				})
			},
			{
				"font",
				new ExcludeIncludeOptionValueParser(delegate(RuleSettings r, ExcludeIncludeOption o)
				{
					r.Resources.Font = o;
				})
			},
			{
				"media",
				new ExcludeIncludeOptionValueParser(delegate(RuleSettings r, ExcludeIncludeOption o)
				{
					r.Resources.Media = o;
				})
			},
			{
				"other",
				new ExcludeIncludeOptionValueParser(delegate(RuleSettings r, ExcludeIncludeOption o)
				{
					r.Resources.Other = o;
				})
			},
			{
				"match-case",
				new BoolValueParser(delegate(RuleSettings r, bool o)
				{
					r.MatchCase = o;
				})
			},
			{
				"redirect",
				new StringValueParser(delegate(RuleSettings r, string o)
				{
					r.Rewrite = o;
				})
			},
			{
				"elemhide",
				new ExcludeIncludeOptionValueParser(delegate(RuleSettings r, ExcludeIncludeOption o)
				{
					r.ElementHide = o;
				})
			},
			{
				"~elemhide",
				new ExcludeIncludeOptionValueParser(delegate(RuleSettings r, ExcludeIncludeOption o)
				{
					r.ElementHide = o;
				})
			},
			{
				"genericblock",
				new ExcludeIncludeOptionValueParser(delegate(RuleSettings r, ExcludeIncludeOption o)
				{
					r.GenericBlock = o;
				})
			},
			{
				"~genericblock",
				new ExcludeIncludeOptionValueParser(delegate(RuleSettings r, ExcludeIncludeOption o)
				{
					r.GenericBlock = o;
				})
			},
			{
				"generichide",
				new ExcludeIncludeOptionValueParser(delegate(RuleSettings r, ExcludeIncludeOption o)
				{
					r.GenericHide = o;
				})
			},
			{
				"~generichide",
				new ExcludeIncludeOptionValueParser(delegate(RuleSettings r, ExcludeIncludeOption o)
				{
					r.GenericHide = o;
				})
			},
			{
				"popup",
				new ExcludeIncludeOptionValueParser(delegate(RuleSettings r, ExcludeIncludeOption o)
				{
					r.Popup = o;
				})
			},
			{
				"~popup",
				new ExcludeIncludeOptionValueParser(delegate(RuleSettings r, ExcludeIncludeOption o)
				{
					r.Popup = o;
				})
			},
			{
				"csp",
				new ListValueParser(delegate(RuleSettings r, string[] o)
				{
					r.CSP = o;
				})
			},
			{
				"sitekey",
				new ListValueParser(delegate(RuleSettings r, string[] o)
				{
					r.SiteKey = o;
				})
			},
			{
				"domain",
				new OnOffListValueParser(delegate(RuleSettings r, string[] o, string[] x)
				{
					r.Domains = o;
					r.DomainExceptions = x;
				})
			}
		};
		/// <summary>
		/// Used for unknown option names: as a list parser with a no-op delegate, it still consumes
		/// the value up to the next comma, so "foo=x|y" is skipped whole.
		/// </summary>
		private static readonly ValueParser _unknownValueParser = new ListValueParser(delegate
		{
		});

		public readonly ResourceTypes Resources = new ResourceTypes();

		public ExcludeIncludeOption ThirdParty;

		public ExcludeIncludeOption Popup;

		public ExcludeIncludeOption ElementHide;

		public ExcludeIncludeOption GenericHide;

		public ExcludeIncludeOption GenericBlock;

		public bool MatchCase;

		public ExcludeIncludeOption Document;

		/// <summary>
		/// Lists start empty rather than null, so matching tests only Length; the list parsers also
		/// always supply an array.
		/// </summary>
		public string[] CSP = Array.Empty<string>();

		public string[] SiteKey = Array.Empty<string>();

		public string[] Domains = Array.Empty<string>();

		public string[] DomainExceptions = Array.Empty<string>();

		public string Rewrite;

		public RuleSettings()
		{
		}

		/// <summary>
		/// Collects a name until '=' or ',' and lets its parser consume any value from i. For
		/// "script,domain=a|~b": at the comma (i=6) "script" is parsed and i stays on the comma,
		/// which is then skipped. At '=' (i=13) the domain parser skips the '=', reads "a|~b" and
		/// leaves i at the end, so the loop ends with an empty builder.
		/// </summary>
		public RuleSettings([NotNull] string ruleSettings)
		{
			StringBuilder stringBuilder = new StringBuilder();
			int i = 0;
			while (i < ruleSettings.Length)
			{
				char c = ruleSettings[i];
				if (c == '=' || c == ',')
				{
					if (stringBuilder.Length > 0)
					{
						ParseRuleSetting(stringBuilder.ToString(), ref i, ruleSettings);
					}
					// Skip the delimiter only if the parser left i on it; after a value, i sits on
					// the next ',', which the next pass meets with an empty name and steps over.
					if (i < ruleSettings.Length && ruleSettings[i] == c)
					{
						i++;
					}
					stringBuilder.Clear();
				}
				else
				{
					stringBuilder.Append(c);
					i++;
				}
			}
			// A last option with no delimiter after it, e.g. "third-party" alone, is still in the
			// builder here.
			if (stringBuilder.Length > 0)
			{
				ParseRuleSetting(stringBuilder.ToString(), ref i, ruleSettings);
			}
		}

		/// <summary>
		/// Falls back to the name without its '~', so "~script" reaches the "script" parser; the
		/// key is passed on with the tilde, which is how that parser stores Exclude.
		/// </summary>
		private void ParseRuleSetting([NotNull] string key, ref int index, [NotNull] string ruleSettings)
		{
			if (!_valueParsers.TryGetValue(key, out ValueParser value) && !(key.StartsWith("~") && _valueParsers.TryGetValue(key.Substring(1), out value)))
			{
				value = _unknownValueParser;
			}
			value.ParseValue(key, ref index, ruleSettings, this);
		}

		/// <summary>
		/// Popup and ThirdParty are tested as (option == Include) != flag, since == and != bind
		/// equally left to right. Exclude with a popup request gives false != true and rejects,
		/// Include gives true != true and passes, and Unset (0) skips the test.
		/// </summary>
		public bool IsMatch(BlockRuleRequest request)
		{
			if (Popup != 0 && Popup == ExcludeIncludeOption.Include != request.IsPopup)
			{
				return false;
			}
			if (ThirdParty != 0 && ThirdParty == ExcludeIncludeOption.Include != request.IsThirdParty)
			{
				return false;
			}
			if (!Resources.IsMatch(request.ResourceType))
			{
				return false;
			}
			if (!IsPageUriMatching(request))
			{
				return false;
			}
			if (!IsSiteKeyMatching(request))
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// Content-filter requests are checked against the domain lists only.
		/// </summary>
		public bool IsMatch(ContentFilterRuleRequest request)
		{
			if (!IsPageUriMatching(request))
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// A request without a site key passes only rules with no sitekey list; one with a key
		/// passes an empty list or an exact, case-sensitive equal entry.
		/// </summary>
		private bool IsSiteKeyMatching(BlockRuleRequest request)
		{
			if (string.IsNullOrEmpty(request.SiteKey))
			{
				return SiteKey.Length == 0;
			}
			return SiteKey.Length == 0 || SiteKey.Any((string key) => key.Equals(request.SiteKey, StringComparison.InvariantCulture));
		}

		private bool IsPageUriMatching(BlockRuleRequest request)
		{
			return IsPageUriMatching(request.PageUri);
		}

		private bool IsPageUriMatching(ContentFilterRuleRequest request)
		{
			return IsPageUriMatching(request.PageUri);
		}

		private bool IsPageUriMatching(Uri pageUri)
		{
			// No lists means every page matches, even with a null pageUri; with any list, a null
			// pageUri never matches.
			if (Domains.Length == 0 && DomainExceptions.Length == 0)
			{
				return true;
			}
			if (pageUri == null)
			{
				return false;
			}
			string host = pageUri.Host;
			if (host.StartsWith("www.", StringComparison.InvariantCulture))
			{
				host = host.Substring(4);
			}
			if (Domains.Length != 0 && !Domains.Any((string domain) => IsHostMatch(domain, host, MatchCase)))
			{
				return false;
			}
			if (DomainExceptions.Length != 0 && DomainExceptions.Any((string domain) => IsHostMatch(domain, host, MatchCase)))
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// True when host equals key or is a subdomain of it; the dot in the suffix keeps "ab.c"
		/// from matching key "b.c" while "a.b.c" does.
		/// </summary>
		internal static bool IsHostMatch(string key, string host, bool matchCase)
		{
			StringComparison comparisonType = (matchCase ? StringComparison.InvariantCulture : StringComparison.InvariantCultureIgnoreCase);
			if (host.Equals(key, comparisonType))
			{
				return true;
			}
			if (host.EndsWith("." + key, matchCase ? StringComparison.InvariantCulture : StringComparison.InvariantCultureIgnoreCase))
			{
				return true;
			}
			return false;
		}
	}
}
