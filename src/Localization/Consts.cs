/*
 * Holds the string keys for localised text, each constant's value equal to its own name, plus
 * several prefixes meant to be joined with a suffix and one literal token. Keys gathers many of
 * these constants together with further keys written as literals that have no constant, grouped by
 * area rather than in declaration order. Because these are const, their values are copied into any
 * other assembly that uses them when it compiles, so a changed value only reaches callers that are
 * rebuilt.
 */
using NLog;
using Shared.Scripts;
using System.Collections.Generic;
using UnityEngine;

namespace Localization
{
	public static class Consts
	{
		//specific to Love Letter
		public const string wildcard_number = "{n}";
		
		/// <summary>
		/// The sso_ keys: the string value, not the identifier, is what a lookup matches, so
		/// renaming an identifier leaves lookups alone but editing a value changes which entry is
		/// found.
		/// </summary>
		public const string sso_dialog_ok = "sso_dialog_ok";
		public const string sso_dialog_fail = "sso_dialog_fail";
		public const string sso_nordadex_account_title = "sso_nordadex_account_title";
		public const string sso_have_nordadex_account = "sso_have_nordadex_account";
		public const string sso_activation_email_sent = "sso_activation_email_sent";
		public const string sso_choose_login_password = "sso_choose_login_password";
		public const string sso_email_send_error = "sso_email_send_error";
		public const string sso_email_subscribe = "sso_email_subscribe";
		public const string sso_enter_password = "sso_enter_password";
		public const string sso_enter_email_or_login = "sso_enter_email_or_login";
		public const string sso_login_email_input_placeholder = "sso_login_email_input_placeholder";

		/// <summary>
		/// Placeholder keys exist separately for login, email and password fields, and Keys adds a
		/// literal "sso_email_or_login_input", so each field needs its own entry.
		/// </summary>
		public const string sso_login_failed = "sso_login_failed";
		public const string sso_login_input_placeholder = "sso_login_input_placeholder";
		public const string sso_email_input_placeholder = "sso_email_input_placeholder";
		public const string sso_login_success = "sso_login_success";
		public const string sso_signup_success = "sso_signup_success";
		public const string sso_password_input_placeholder = "sso_password_input_placeholder";
		public const string sso_welcome_message = "sso_welcome_message";
		public const string sso_dialog_title = "sso_dialog_title";
		public const string sso_login_username = "sso_login_username";
		public const string sso_login_email = "sso_login_email";
		public const string sso_login_validated = "sso_login_validated";
		public const string sso_login_not_validated = "sso_login_not_validated";
		public const string sso_login = "sso_login";
		public const string sso_logout = "sso_logout";
		public const string sso_resend_activation_email = "sso_resend_activation_email";
		public const string sso_forgot_password = "sso_forgot_password";
		public const string sso_password_reset_email_sent = "sso_password_reset_email_sent";
		public const string sso_subscribe_newsletter = "sso_subscribe_newsletter";
		public const string sso_login_too_short = "sso_login_too_short";
		public const string sso_login_exists = "sso_login_exists";
		public const string sso_password_too_weak = "sso_password_too_weak";
		public const string sso_invalid_email_title = "sso_invalid_email_title";
		public const string sso_invalid_email_message = "sso_invalid_email_message";

		/// <summary>
		/// Error keys are distinct from similar non-error ones: sso_error_login_exists and
		/// sso_login_exists are two different entries.
		/// </summary>
		public const string sso_error_enter_login_email_password = "sso_error_enter_login_email_password";
		public const string sso_error_login_exists = "sso_error_login_exists";

		public const string sso_error_account_not_found = "sso_error_account_not_found";

		/// <summary>
		/// Generic words kept under one ui_common_ prefix; Keys also lists a literal
		/// "ui_common_start" that has no constant here.
		/// </summary>
		public const string ui_common_play = "ui_common_play";
		public const string ui_common_ok = "ui_common_ok";
		public const string ui_common_cancel = "ui_common_cancel";
		public const string ui_common_yes = "ui_common_yes";
		public const string ui_common_no = "ui_common_no";
		public const string ui_common_error = "ui_common_error";
		public const string ui_common_success = "ui_common_success";
		public const string ui_common_quit = "ui_common_quit";

		/// <summary>
		/// Settings keys; Keys adds literal settings entries such as "settings_windowed" and
		/// "settings_game_speed" that have no constant.
		/// </summary>
		public const string settings_support = "settings_support";
		public const string settings_title = "settings_title";
		public const string settings_language = "settings_language";
		public const string settings_achievements = "settings_achievements";

		public const string paused_title = "paused_title";
		public const string pausemenu_resume = "pausemenu_resume";

		/// <summary>
		/// Keys adds three further gameconfig_ entries as literals at its end, next to the rules
		/// keys.
		/// </summary>
		public const string gameconfig_title = "gameconfig_title";
		public const string gameconfig_ai = "gameconfig_ai";

		/// <summary>
		/// Mode labels; Keys places them beside literal mode keys such as "ui_quickstart",
		/// "ui_singleplayer" and the "ui_multiplayer_" entries.
		/// </summary>
		public const string ui_ranked = "ui_ranked";
		public const string ui_classic = "ui_classic";
		public const string ui_tutorial = "ui_tutorial";
		public const string ui_quicktutorial = "ui_quicktutorial";
		

		/// <summary>
		/// Keys lists these three beside the literal "ui_return_menu" and "ui_more_games" entries.
		/// </summary>
		public const string ui_quit_game = "ui_quit_game";
		public const string ui_quit_game_confirm = "ui_quit_game_confirm";
		public const string ui_leave_game = "ui_leave_game";

		public const string name_you = "name_you";
		public const string name_player_x = "name_player_x";

		public const string ui_challenge_mode = "ui_challenge_mode";
		public const string ui_signin_message = "ui_signin_message";
		public const string ui_signin = "ui_signin";
		public const string ui_signin_success = "ui_signin_success";
		public const string ui_signin_failed = "ui_signin_failed";

		public const string results_title = "results_title";
		/// <summary>
		/// A prefix, not a full key: a caller appends a suffix to it, and none of the combined keys
		/// appear in Keys.
		/// </summary>
		public const string results_position_prefix = "results_position_";
		public const string ui_congratulations = "ui_congratulations";
		public const string achievement_earned = "achievement_earned";
		public const string select_game_mode = "select_game_mode";
		public const string ui_finished = "ui_finished";

		/// <summary>
		/// Keys adds a literal "leaderboards_friends" beside these two.
		/// </summary>
		public const string leaderboards_title = "leaderboards_title";
		public const string leaderboards_global = "leaderboards_global";

		/// <summary>
		/// A title plus introduction, basic, intermediate and full entries; Keys lists the same
		/// five in a different order.
		/// </summary>
		public const string tutorial_select_title = "tutorial_select_title";
		public const string tutorial_select_introduction = "tutorial_select_introduction";
		public const string tutorial_select_basic = "tutorial_select_basic";
		public const string tutorial_select_intermediate = "tutorial_select_intermediate";
		public const string tutorial_select_full = "tutorial_select_full";

		public const string achievements_earned_title = "achievements_earned_title";

		/// <summary>
		/// Example of the prefix rule: network_prefix "NMN_" followed by "public_game" gives
		/// "NMN_public_game", the value of network_public_game below.
		/// </summary>
		public const string network_prefix = "NMN_";
		/// <summary>
		/// Another prefix; full error keys are formed by appending a suffix to it.
		/// </summary>
		public const string pun_error_prefix = "pun_error_";
		public const string network_public_game = "NMN_public_game";
		public const string network_private_game = "NMN_private_game";

		/// <summary>
		/// Prefix for a second family of error keys, built the same way by appending a suffix.
		/// </summary>
		public const string nordadex_error_prefix = "ASM_";

		/// <summary>
		/// Example: card_name_prefix plus the CardData.eType name Guard gives "card_name_Guard",
		/// one of eight card-name literals in Keys, one for each eType value from Guard to
		/// Princess.
		/// </summary>
		public const string card_name_prefix = "card_name_";

		public const string use_result_reason_protected = "use_result_reason_protected"; // when a player passes a guard to another who is handmaiding.
		public const string use_result_reason_playable = "use_result_reason_playable";


		public const string symbol_plus = "symbol_plus";

		/// <summary>
		/// Multiplayer keys; further multiplayer keys such as "ui_multiplayer_create" and
		/// "ui_multiplayer_join" appear only as literals in Keys.
		/// </summary>
		public const string ui_multiplayer_room_key = "ui_multiplayer_room_key";
		public const string ui_boot_error_message = "ui_boot_error_message";
		public const string net_message_invite = "net_message_invite";

		/// <summary>
		/// A title and body pair, separate from ui_quit_game and ui_quit_game_confirm above.
		/// </summary>
		public const string ui_multiplayer_quit_game_title = "ui_multiplayer_quit_game_title";
		public const string ui_multiplayer_quit_game_blurb = "ui_multiplayer_quit_game_blurb";


		//rules text
		public const string rules_baron_desc = "rules_baron_desc";
		/// <summary>
		/// Rules text keys: a title and a description for each of the eight card types, then four
		/// section titles (cards, end of round, setup, turn) and three section bodies (end of
		/// round, setup, turn).
		/// </summary>
		public const string rules_baron_title = "rules_baron_title";
		public const string rules_countess_desc = "rules_countess_desc";
		public const string rules_countess_title = "rules_countess_title";
		public const string rules_guard_title = "rules_guard_title";

		public const string rules_guard_desc = "rules_guard_desc";
		public const string rules_handmaid_desc = "rules_handmaid_desc";
		public const string rules_handmaid_title = "rules_handmaid_title";
		public const string rules_king_desc = "rules_king_desc";
		public const string rules_king_title = "rules_king_title";
		public const string rules_priest_desc = "rules_priest_desc";
		public const string rules_priest_title = "rules_priest_title";
		public const string rules_prince_desc = "rules_prince_desc";
		public const string rules_prince_title = "rules_prince_title";
		public const string rules_princess_desc = "rules_princess_desc";
		public const string rules_princess_title = "rules_princess_title";
		public const string rules_title_cards = "rules_title_cards";
		public const string rules_title_endround = "rules_title_endround";
		public const string rules_title_setup = "rules_title_setup";
		public const string rules_title_turn = "rules_title_turn";
		public const string rules_endround = "rules_endround";
		public const string rules_setup = "rules_setup";
		public const string rules_turn = "rules_turn";

		/// <summary>
		/// Keys is a static list built once when the type initialises; it holds only part of the
		/// constants above and adds literal entries, so a new constant is not included here until
		/// it is added by hand.
		/// </summary>
		public static List<string> Keys = new List<string>()
		{
			net_message_invite,
			ui_boot_error_message,
			
			sso_nordadex_account_title,
			sso_have_nordadex_account,
			sso_activation_email_sent,
			sso_resend_activation_email,
			sso_choose_login_password,
			sso_dialog_fail,
			sso_dialog_ok,
			sso_dialog_title,
			sso_email_send_error,
			sso_email_subscribe,
			sso_enter_email_or_login,
			sso_login,
			sso_login_email,
			sso_login_email_input_placeholder,
			sso_login_failed,
			sso_login_input_placeholder,
			sso_email_input_placeholder,
			"sso_email_or_login_input",
			sso_login_not_validated,
			sso_login_success,
			sso_signup_success,
			sso_login_username,
			sso_login_validated,
			sso_logout,
			sso_password_input_placeholder,
			sso_welcome_message,
			sso_subscribe_newsletter,
			sso_forgot_password,
			sso_password_reset_email_sent,
			sso_login_too_short,
			sso_login_exists,
			sso_password_too_weak,
			sso_enter_password,
			sso_error_enter_login_email_password,
			sso_error_login_exists,
			sso_error_account_not_found,


			ui_common_cancel,
			ui_common_no,
			ui_common_ok,
			ui_common_play,
			"ui_common_start",
			ui_common_yes,
			ui_common_error,
			ui_common_success,
			ui_common_quit,
			settings_title,
			settings_support,
			settings_language,
			settings_achievements,
			"settings_windowed",
			"settings_focus_loss_pause",
			"settings_game_speed",
			paused_title,
			pausemenu_resume,
			gameconfig_title,
			

			"inv_costumes",
			ui_ranked,
			ui_classic,
			ui_tutorial,
			"ui_quickstart",
			"ui_singleplayer",
			"ui_multiplayer_private",
			"ui_multiplayer_public",
			"ui_multiplayer_online_play",

			results_title,

			ui_congratulations,
			"ui_round_complete",
			achievement_earned,
			select_game_mode,
			name_player_x,
			ui_finished,

			leaderboards_title,
			leaderboards_global,
			"leaderboards_friends",

			tutorial_select_title,
			tutorial_select_basic,
			tutorial_select_introduction,
			tutorial_select_intermediate,
			tutorial_select_full,

			achievements_earned_title,

			"ui_select_guard_target",

			ui_quit_game,
			ui_quit_game_confirm,
			ui_leave_game,
			"ui_return_menu",
			"ui_more_games",

			"ui_settings_music",
			"ui_settings_sfx",
			"ui_settings_battery_mode",
			"ui_settings_battery_saver",
			"ui_settings_battery_balanced",
			"ui_settings_battery_performance",

			//skin / card names - these are contained in the skindata
			"card_name_Guard",
			"card_name_Priest",
			"card_name_Baron",
			"card_name_Handmaid",
			"card_name_Prince",
			"card_name_King",
			"card_name_Countess",
			"card_name_Princess",

			ui_multiplayer_room_key,
			"ui_multiplayer_invite", //Invite Steam friends or share code
			"ui_multiplayer_sharecodecaption",
			"ui_multiplayer_create", //labels
			"ui_multiplayer_join",

			rules_baron_desc,
			rules_baron_title,
			rules_countess_title,
			rules_countess_desc,
			rules_guard_title,
			rules_guard_desc,
			rules_handmaid_desc,
			rules_handmaid_title,
			rules_king_desc,
			rules_king_title,
			rules_priest_desc,
			rules_priest_title,
			rules_prince_desc,
			rules_prince_title,
			rules_princess_desc,
			rules_princess_title,
			rules_title_cards,
			rules_title_endround,
			rules_title_setup,
			rules_title_turn,
			rules_setup,
			rules_turn,
			rules_endround,

			//game config
			"gameconfig_hide_stars",
			"gameconfig_tokens_to_win",
			"gameconfig_turn_time"
		};
    }
}
