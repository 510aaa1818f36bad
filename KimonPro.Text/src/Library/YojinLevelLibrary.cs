/*
 * Holds a fixed, in-memory set of reading texts and two key lookups over it. Build runs once, when
 * the class is first used, and fills the read-only Entries list with 24 entries. These are seven
 * purposes times three levels, followed by three fixed texts chosen by the role of the key gate in
 * the best direction. FindLevel and FindRole both scan that same list and match on one pipe-joined
 * key string, so every key must stay unique and keep the shape the finders build. Nothing in the
 * list changes after Build returns.
 */
using System.Collections.Generic;
using System.Linq;

namespace KimonPro.Text.Library
{
    /// <summary>
    /// 目的別 × 吉凶 の読み（総合と用神がある6つの目的 × 吉・平・凶 = 21件）に加え、
    /// 用神の役割（主・副・なし）だけで決まる定型3件を含んだライブラリです。
    /// </summary>
    public static class YojinLevelLibrary
    {
        /// <summary>
        /// Category label given to all 24 entries built below; neither finder compares it, so
        /// changing it does not affect lookup.
        /// </summary>
        public const string CategoryName = "用神別";
        /// <summary>
        /// The three role keys reuse the "label|label" shape of the level keys, so they share the
        /// one list instead of needing a separate table. A caller passes one of these constants to
        /// FindRole rather than a purpose and a level.
        /// </summary>
        public const string RolePrimaryKey = "用神の主|最良方位";
        public const string RoleSecondaryKey = "用神の副|最良方位";
        public const string RoleNoneKey = "用神なし|最良方位";

        /// <summary>
        /// Set once by the static initializer. Exposing it as IReadOnlyList keeps callers from
        /// adding or removing entries through this property, so every lookup sees the same 24
        /// entries in the same order.
        /// </summary>
        public static IReadOnlyList<PremiumReadingEntry> Entries { get; } = Build();

        /// <summary>
        /// Joins the two labels with a pipe and scans the list in order. For example, "求財" and "吉"
        /// become "求財|吉" and match the fourth entry. Labels must match the purpose names and the
        /// level marks 吉, 平 or 凶 used below exactly. Any other spelling, an unknown purpose, or a
        /// null label, which interpolates as empty and gives "|吉", matches nothing and yields null,
        /// so callers must handle null. Because the role keys share this shape, the labels "用神の主"
        /// and "最良方位" also reach a role entry here.
        /// </summary>
        public static PremiumReadingEntry? FindLevel(string purposeLabel, string level)
            => Entries.FirstOrDefault(e => e.Key == $"{purposeLabel}|{level}");

        /// <summary>
        /// Compares the whole string exactly and is meant for the three Role*Key constants. A full
        /// level key such as "旅行|凶" also matches, and any unmatched string yields null.
        /// </summary>
        public static PremiumReadingEntry? FindRole(string roleKey)
            => Entries.FirstOrDefault(e => e.Key == roleKey);

        /// <summary>
        /// Both finders stop at the first equal key, so with unique keys the order of entries does
        /// not change any result. Each entry's body joins an explanatory paragraph with a second
        /// paragraph of practical tips, and that joined text is what is stored.
        /// </summary>
        private static List<PremiumReadingEntry> Build()
        {
            // A capacity of 24 is the exact count added below, 21 level entries plus 3 role
            // entries, so the list never has to grow. A wrong number costs only a reallocation,
            // but it should be kept in step when entries are added.
            var list = new List<PremiumReadingEntry>(24);

            // ── 総合（用神のない目的） ──
            list.Add(new PremiumReadingEntry(
                CategoryName, "総合|吉", "総合×吉の用神別の読み",
                "総合の目的には、特定の用神の門がありません。盤全体の八門・九星・八神の吉凶を合計して、八方位を採点します。その最良方位が4点以上で吉と出たときは、複数の吉の要素が同じ方位に重なっているということです。願いを一つに絞らず、日々の外出や気分転換、全体の流れを整えたいときに、その方位を選ぶとよいでしょう。吉と出た場合でも、同じ盤の他の目的の採点と見比べると、使い道がいっそう絞れます。結果を保証するものではなく、行動の向きを選ぶ目安として、無理のない範囲で取り入れてください。"
                + "運用のヒントとして、吉と出た方位は一日の中で最も点数の高い時間帯とあわせて選ぶと、行動の質が上がります。出発前に天候や体調を確かめ、無理のない範囲で試してみてください。"));

            // The overall texts name score bands: 4 or more for good, 3 or below for neutral, and
            // minus 4 or below for bad. No scoring happens in this class, so if the thresholds
            // used to pick a level change, the wording of these three texts must be changed to
            // match.
            list.Add(new PremiumReadingEntry(
                CategoryName, "総合|平", "総合×平の用神別の読み",
                "総合では用神を特定せず、八門・九星・八神の吉凶を合計して八方位を採点します。最良方位が平と出たときは、点数が3点以下で、吉と凶の要素が拮抗しているか、大きな偏りのない盤です。大きな変化を狙うより、普段どおりの行動範囲で、小さな一歩を試すのが向いています。気になる用事がある場合は、目的別の採点に切り替えて、その目的に合う方位を探してみてください。平の盤は、静かに準備や整理を進める時間としても使えます。焦らず、時間帯をずらして盤を確かめ直すことも有効です。"
                + "運用のヒントとして、平の日は新しい試みより、習慣の維持や身の回りの整理が向いています。気になる事柄を一つ選び、盤が良くなる日まで、情報収集と準備を進めておきましょう。"));

            list.Add(new PremiumReadingEntry(
                CategoryName, "総合|凶", "総合×凶の用神別の読み",
                "総合の最良方位でも凶と出たときは、八方位のうち最も良いものでも点数がマイナス4点以下という盤です。吉の要素が少なく、凶の門や星、神が多く入っている状態といえます。このような盤では、遠出や大きな決断を控え、近場の用事や休息、整理に時間を使うのが穏当です。重要な予定がある場合は、同じ日の別の時間帯の盤や、別の日の盤を確かめ直すと、より良い選択肢が見つかります。凶と出ても運勢を決めつけるものではなく、備えを知る手がかりです。慎重に確認を重ねて、安全第一で過ごしましょう。"
                + "運用のヒントとして、凶と出た日は予定を減らし、睡眠・食事・連絡の確認を丁寧に行いましょう。やむを得ない外出は、近場で短時間にとどめ、帰宅後に気持ちを整える時間を持つと落ち着きます。"));

            // ── 求財（生門・休門） ──
            list.Add(new PremiumReadingEntry(
                CategoryName, "求財|吉", "求財×吉の用神別の読み",
                "求財の用神は生門（主）と休門（副）です。最良方位が吉と出たときは、これらの門が入る方位や、他の吉の要素が重なる方位が高く評価されています。取引先への訪問、見積もりの提出、仕入れの相談、収入源を増やす準備などに、その方位を使うと噛み合います。主の生門が入っているなら積極的な拡大、副の休門が入っているなら堅実な守りと整えに向きます。吉と出た場合でも、数字を確かめながら段階的に進めることが長続きの秘訣です。得たものを次の備えに回す視点も、この配置を活かすコツです。"
                + "運用のヒントとして、吉と出た方位に出向く前に、見積書や契約書の条件を一度読み直しておくと安心です。結果を急がず、後日の振り返りで成果を点検する習慣を持ちましょう。"));

            // Each purpose block follows one pattern. The good text names the key gates and their
            // primary and secondary roles, and the neutral and bad texts refer back to those same
            // gates, so gate names must stay consistent across all three levels when editing.
            list.Add(new PremiumReadingEntry(
                CategoryName, "求財|平", "求財×平の用神別の読み",
                "求財で最良方位が平と出たときは、生門や休門の効果が十分に高まっていないか、凶の要素と相殺されている盤です。大きな投資や契約の判断は急がず、情報収集や下調べ、帳簿の見直しといった地固めに時間を使うのが向いています。用神の門が別の方位に入っている場合は、その方位の点数と、凶の要素の有無を見比べてみましょう。平の盤は、動かない選択も立派な戦略です。条件を整理し、次に吉の盤が巡ったときに動けるよう、資料や連絡先を準備しておくと安心です。"
                + "運用のヒントとして、平の日は取引先への挨拶や、請求書・領収書の整理など、信用を積む作業が向いています。数字を確かめる習慣を続けると、吉の盤が巡ったときに迷わず動けます。"));

            // Every bad text advises checking another time slot or another day before acting,
            // which keeps it in line with the overall bad text.
            list.Add(new PremiumReadingEntry(
                CategoryName, "求財|凶", "求財×凶の用神別の読み",
                "求財の最良方位でも凶と出たときは、生門や休門が入っても凶の要素に押さえられ、八方位のどこも点数が低い盤です。大きな金銭のやり取りや投資、新規の契約は日を改め、別の時間帯の盤や別の日の盤を確かめ直すのが賢明です。出ていくお金の点検や、不要な契約の見直し、支出の整理といった守りの作業には使えます。損失を恐れて動けなくなるより、上限を決めたうえで必要な手続きだけを進める姿勢が落ち着きます。信頼できる専門家へ相談して、第三者の目を入れることも有効です。"
                + "運用のヒントとして、凶と出た日は契約書への署名や大きな買い物を控え、保留にする勇気を持ちましょう。時間を置くだけでも冷静な判断ができ、損失の芽を早めに摘み取れます。"));

            // ── 恋愛（休門・生門） ──
            list.Add(new PremiumReadingEntry(
                CategoryName, "恋愛|吉", "恋愛×吉の用神別の読み",
                "恋愛の用神は休門（主）と生門（副）です。最良方位が吉と出たときは、人と人を和らげる休門や、縁が育つ生門が良い位置に入り、他の吉の要素も重なっています。大切な話し合い、デートの場所選び、紹介を受ける集まりなどに、その方位を使うと自然な流れになりやすいでしょう。主の休門が入るなら穏やかに関係を深める使い方、副の生門なら関係を育てる行動に向いています。吉と出た日でも、相手のペースを尊重し、言葉と時間を丁寧に重ねる姿勢が実りを支えます。"
                + "運用のヒントとして、吉と出た方位では、相手の話を聞く時間を多く取り、自分の気持ちは短い言葉で伝えるとよいでしょう。会う場所の雰囲気や、相手の体調への気づかいも忘れずに整えてください。"));

            // For romance the gate roles are the reverse of those for wealth, with 休門 primary and
            // 生門 secondary, so the two blocks cannot be copied onto each other unchanged.
            list.Add(new PremiumReadingEntry(
                CategoryName, "恋愛|平", "恋愛×平の用神別の読み",
                "恋愛で最良方位が平と出たときは、休門や生門の力が十分に高まっていない、吉凶が拮抗する盤です。大きな告白や決断は急がず、いつもの穏やかな関わり方を続けるのが向いています。連絡の頻度を整える、相手の話をよく聞く、共通の趣味の時間を作るといった、小さな積み重ねが後に活きてきます。用神の門が別の方位にあるなら、その方位の点数も確かめてみましょう。平の盤は、気持ちを整理して、自分の望みを言葉にしておく時間にもなります。無理に進展を急がないことが大切です。"
                + "運用のヒントとして、平の日は、相手の近況に関心を向ける小さな連絡や、共通の話題づくりが向いています。相手の返信を待つ時間も大切にし、自分の生活を充実させておくと、気持ちに余裕が生まれます。"));

            list.Add(new PremiumReadingEntry(
                CategoryName, "恋愛|凶", "恋愛×凶の用神別の読み",
                "恋愛の最良方位でも凶と出たときは、八方位のどこも点数が低く、すれ違いが生じやすい盤です。大切な告白や重い話し合いは日を改めるのが穏当で、同じ日の別の時間帯の盤も確かめてみてください。感情が高ぶりやすいときは、連絡を急がず、返信の前に一呼吸おく工夫が役立ちます。近況報告や感謝の短い言葉など、負担の少ない関わり方にとどめるとよいでしょう。凶と出ても、関係の良し悪しを決めるものではありません。次に吉の盤が巡るまで、気持ちを整えながら待つ姿勢が助けになります。"
                + "運用のヒントとして、凶と出た日は、返信の文面を一晩置いてから送る、感情的な話題を避けるといった工夫が役立ちます。相手の事情を想像し、誤解が生じた場合は、後日あらためて丁寧に伝えましょう。"));

            // ── 交渉（休門・開門） ──
            list.Add(new PremiumReadingEntry(
                CategoryName, "交渉|吉", "交渉×吉の用神別の読み",
                "交渉の用神は休門（主）と開門（副）です。最良方位が吉と出たときは、人間関係を和らげる休門や、目上や貴人への働きかけに向く開門が良い位置に入っています。契約の打ち合わせ、条件の擦り合わせ、重要な面談などに、その方位を使うと話が円滑に進みやすいでしょう。主の休門なら双方が納得できる落としどころを探る場に、副の開門なら新規の申し入れや目上への相談に向いています。吉と出た日でも、事前の資料準備と、合意事項の書面化を忘れないことが大切です。"
                + "運用のヒントとして、吉と出た方位や時間帯に面談を設定し、要点を三つに絞った資料を用意すると、話が整理されます。合意内容は、その場で口頭確認し、後で書面にまとめて共有しておきましょう。"));

            // Negotiation names 休門 as primary and 開門 as secondary. The RolePrimaryKey text below
            // also lists each purpose's primary gate, so a change here must be mirrored there.
            list.Add(new PremiumReadingEntry(
                CategoryName, "交渉|平", "交渉×平の用神別の読み",
                "交渉で最良方位が平と出たときは、休門や開門の効果が十分には現れていない盤です。重要な決定は持ち越し、条件の確認や情報の整理、相手の事情の下調べに時間を使うのが向いています。大きな合意を一気に取りつけるより、小さな合意を積み重ねる進め方が合います。用神の門が別の方位にあるなら、その方位の採点も確かめて、会場や時間帯の選択肢を広げてみましょう。平の盤は準備の時間です。資料の質を高め、相手の疑問を先回りして整理しておくと、次の好機に強みになります。"
                + "運用のヒントとして、平の日は、相手の立場や過去のやり取りを整理し、想定される質問への回答を準備する時間に充てると効果的です。次の面談の日取りを、盤が良い日に合わせて調整する手もあります。"));

            list.Add(new PremiumReadingEntry(
                CategoryName, "交渉|凶", "交渉×凶の用神別の読み",
                "交渉の最良方位でも凶と出たときは、八方位のどこも点数が低く、不利が出やすい盤です。重要な契約や決断、強い主張を伴う話し合いは、日や時間帯を改めるのが賢明です。やむを得ず臨む場合は、譲れない点と譲れる点を事前に分け、合意事項を書面で確認しながら進めてください。第三者の同席や、専門家への事前相談も有効です。凶と出ても、交渉の結果を決めつけるものではありません。準備と記録を丁寧に重ね、冷静さを保つことが、不利な盤での最良の備えになります。"
                + "運用のヒントとして、凶と出た日は、感情的な発言を控え、議事録とメモを丁寧に残しておきましょう。主張がぶつかった場合は、一旦持ち帰って冷静に再検討する余地を、相手にも伝えておくと安心です。"));

            // ── 健康（生門・休門） ──
            list.Add(new PremiumReadingEntry(
                CategoryName, "健康|吉", "健康×吉の用神別の読み",
                "健康の用神は生門（主）と休門（副）です。最良方位が吉と出たときは、体を養う生門や、静養に向く休門が良い位置に入っています。検診の予約、運動の習慣づくり、療養や休養のための外出などに、その方位を使うと取り組みやすくなります。主の生門なら活力を育てる使い方、副の休門なら心身を休める使い方が向いています。吉と出た日でも、無理に体を追い込まず、続けられる範囲で整えることが基本です。気になる症状がある場合は、医療機関にご相談ください。体調の波を見ながら、予定の量を調整する姿勢も大切です。"
                + "運用のヒントとして、吉と出た方位では、無理のない散歩や温浴など、続けやすい養生を選びましょう。体調の記録をつけると、変化に早く気づけて、受診の判断材料にもなります。"));

            // Every health text, including the neutral and bad ones, tells the reader to consult a
            // medical institution whatever the result; keep that sentence when rewording.
            list.Add(new PremiumReadingEntry(
                CategoryName, "健康|平", "健康×平の用神別の読み",
                "健康で最良方位が平と出たときは、生門や休門の力が十分には高まっていない、穏やかな盤です。普段どおりの生活リズムを整え、睡眠、食事、軽い運動を丁寧に続けるのが向いています。体調の小さな変化に気づいたら、早めに休む、受診を考えるといった対処を心がけてください。用神の門が別の方位にあるなら、その方位の採点も確かめて、外出先を選ぶ参考にするとよいでしょう。平の盤は、体の声を聞く時間にもなります。気になる症状は医療機関に相談し、自己判断を避けてください。"
                + "運用のヒントとして、平の日は、睡眠時間と食事の時間を整える、水分をこまめに取るといった基本の養生が向いています。不調が続く場合は、占いに頼らず、早めに医療機関へ相談してください。"));

            list.Add(new PremiumReadingEntry(
                CategoryName, "健康|凶", "健康×凶の用神別の読み",
                "健康の最良方位でも凶と出たときは、八方位のどこも点数が低く、体への負担が出やすい盤です。無理な外出や激しい運動、遠方への移動は控え、休養を優先するのが穏当です。やむを得ず出かける場合は、時間に余裕を持ち、水分・休憩・防寒などの備えを整えてください。凶と出ても、体調を決めつけるものではありません。気になる症状がある場合は、占いの結果にかかわらず、速やかに医療機関へご相談ください。安全第一で、静かに過ごす選択も立派な養生です。"
                + "運用のヒントとして、凶と出た日は、予定を減らして早めに休み、体を冷やさない服装を選びましょう。症状が気になる場合は、日の吉凶にかかわらず、速やかに専門の医療機関を受診してください。"));

            // ── 学業（景門・開門） ──
            list.Add(new PremiumReadingEntry(
                CategoryName, "学業|吉", "学業×吉の用神別の読み",
                "学業の用神は景門（主）と開門（副）です。最良方位が吉と出たときは、表舞台に立つ景門や、新規開始に向く開門が良い位置に入っています。試験や発表、資格取得に向けた勉強、新しい学びの開始などに、その方位を使うと集中しやすくなるでしょう。主の景門なら成果を示す場面、副の開門なら新しいことを始める場面に向いています。吉と出た日でも、基礎の復習と体調管理を欠かさないことが大切です。計画を紙に書き出して、一日の学習量を無理なく決めておきましょう。"
                + "運用のヒントとして、吉と出た方位では、試験会場の下見や、新しい学習拠点の確認、図書館での集中学習などが向いています。当日の持ち物と時間配分を紙に書き出して、落ち着いて臨みましょう。"));

            // Study uses 景門 as primary and 開門 as secondary, and 景門 appears as a primary gate only
            // in this block.
            list.Add(new PremiumReadingEntry(
                CategoryName, "学業|平", "学業×平の用神別の読み",
                "学業で最良方位が平と出たときは、景門や開門の力が十分には高まっていない、吉凶が拮抗する盤です。普段どおりの学習ペースを保ち、新しい教材や方法は様子を見ながら取り入れるのが向いています。弱点の復習や、ノートの整理など、地道な作業に時間を使うと、のちの伸びにつながります。用神の門が別の方位にあるなら、その方位の採点も確かめ、学習場所の選択肢を広げてみてください。平の盤は、基礎を固める時間です。焦らず、毎日の積み重ねを大切にしましょう。"
                + "運用のヒントとして、平の日は、苦手分野の洗い出しと、復習計画の見直しに時間を使いましょう。短い時間でも毎日同じ時刻に机に向かうと、学習のリズムが安定し、焦りが和らぎます。"));

            list.Add(new PremiumReadingEntry(
                CategoryName, "学業|凶", "学業×凶の用神別の読み",
                "学業の最良方位でも凶と出たときは、八方位のどこも点数が低く、集中が乱れやすい盤です。大切な試験や重要な学習の予定は、体調と環境を整えてから臨むのが穏当です。日を改められる予定は、別の時間帯の盤や別の日の盤も確かめてください。やむを得ず臨む場合は、持ち物の確認、会場までの経路、睡眠と食事の準備を丁寧に行い、落ち着いて取り組みましょう。凶と出ても、実力や結果を決めつけるものではありません。準備を重ねてきた自分を信じ、できることに集中してください。"
                + "運用のヒントとして、凶と出た日は、無理に新しい範囲へ進まず、基礎の確認や睡眠の確保を優先しましょう。試験当日は、移動時間に余裕を持ち、前日までに持ち物を揃えておくと安心です。"));

            // ── 旅行（開門のみ） ──
            list.Add(new PremiumReadingEntry(
                CategoryName, "旅行|吉", "旅行×吉の用神別の読み",
                "旅行の用神は開門（主）のみです。最良方位が吉と出たときは、新しい始まりや移動に向く開門が良い位置に入り、他の吉の要素も重なっています。遠方への外出や、旅の出発、環境を変える移動などに、その方位を選ぶと気持ちよく動き出せるでしょう。吉と出た日でも、天候や交通の確認、持ち物の準備、同行者との連絡手段の確保は欠かせません。無理のない日程で、体力に合わせた行程にすると、方位の良さをゆっくり味わえます。到着後の連絡や、帰りの余裕も大切にしましょう。"
                + "運用のヒントとして、吉と出た方位へ向かう際は、出発前に宿・交通・天候の最新情報を確かめましょう。余裕のある日程で、体力に合わせた行程を選ぶと、旅の満足度が高まります。"));

            // Travel's texts name 開門 as its only key gate and give no secondary gate, so a
            // secondary-role reading has no travel gate to refer to.
            list.Add(new PremiumReadingEntry(
                CategoryName, "旅行|平", "旅行×平の用神別の読み",
                "旅行で最良方位が平と出たときは、開門の力が十分には高まっていない、吉凶が拮抗する盤です。大きな遠出よりも、近場への外出から試してみると、無理なく流れを確かめられます。日程に余裕を持たせ、予備の宿や経路を調べておくと安心です。用神の開門が別の方位に入っているなら、その方位の採点も見比べ、行き先の選択肢を広げてみてください。平の盤は、旅の計画をじっくり練る時間にも使えます。情報を集め、持ち物と日程を整えて、次の好機に備えておくとよいでしょう。"
                + "運用のヒントとして、平の日は、近場の散歩や日帰りの外出で、移動の感覚を試してみましょう。次の遠出の計画を立てる際の予行演習として、持ち物や時間配分を確かめる機会になります。"));

            list.Add(new PremiumReadingEntry(
                CategoryName, "旅行|凶", "旅行×凶の用神別の読み",
                "旅行の最良方位でも凶と出たときは、八方位のどこも点数が低く、思わぬ不都合が出やすい盤です。遠方への大きな移動は、この時間帯や日を避け、日程を組み直すのが賢明です。やむを得ず出かける場合は、時間に余裕を持ち、天候・交通・宿の確認を重ねてください。同行者がいる場合は、連絡手段と集合場所を事前に決めておくと安心です。凶と出ても、旅そのものを否定するものではありません。別の日の盤や、別の時間帯の盤を確かめ、最も条件の良い出発のタイミングを探してみましょう。"
                + "運用のヒントとして、凶と出た日は、遠方への出発を延ばせるか、別の日や別の時間帯の盤を確認してみましょう。変更が難しい場合は、保険や予備日、緊急連絡先の準備を整えて、安全を第一に動いてください。"));

            // ── 用神の役割（主・副・なし） ──
            list.Add(new PremiumReadingEntry(
                CategoryName, RolePrimaryKey, "用神（主）が最良方位に入るときの読み",
                "目的ごとに定められた用神の主の門が、そのまま最良方位に入っているときは、最も素直に読める配置です。たとえば求財なら生門、恋愛や交渉なら休門、健康なら生門、学業なら景門、旅行なら開門が、最も点数の高い方位に入っている状態を指します。目的と最良方位が噛み合っているため、その方位をそのまま活用する方針で迷いません。ただし他の凶の要素が同じ方位に重なる場合は、点数や根拠を確かめ、準備と確認を丁寧に重ねてください。用神が整っていても、行動の質が結果を支えます。"
                + "運用のヒントとして、用神の主が最良方位に入る盤は、目的との結びつきが明確なため、行動の計画が立てやすくなります。時間帯の点数や吉時間とあわせて、具体的な予定に落とし込みましょう。"));

            // The secondary-role text tells the reader to compare against the direction holding
            // the primary gate, so it reads sensibly only for purposes that define one.
            list.Add(new PremiumReadingEntry(
                CategoryName, RoleSecondaryKey, "用神（副）が最良方位に入るときの読み",
                "目的ごとに定められた用神の副の門が、最良方位に入っているときの読みです。主の門ではなく副の門が最も点数の高い方位に入っているため、目的との相性は十分に良いものの、最良の形とは限りません。主の門が別の方位にある場合は、その方位の点数と見比べて、行き先を選んでみましょう。副の門は、補助的に働く吉門のため、無理のない範囲で、目的に沿った穏やかな使い方に向いています。大きな賭けは控え、段階的に成果を確かめながら進めると安心です。主の門が入る方位との差が小さい場合は、移動の負担や時間帯の条件を比べて選ぶのも実務的です。"
                + "運用のヒントとして、用神の副の門が最良方位にあるときは、主の門が入る方位の点数と比べて、行き先を絞りましょう。差が小さいなら、距離や移動の負担が軽い方を選ぶのが実務的です。"));

            // The none-role text says it also covers the overall purpose, which has no key gates,
            // so an overall level entry can be shown together with this role entry.
            list.Add(new PremiumReadingEntry(
                CategoryName, RoleNoneKey, "用神が最良方位に入らないときの読み",
                "最良方位に、その目的の用神（主・副）のいずれも入っていないときの読みです。点数は、他の吉門や吉星、吉神の重なりで高くなっているため、目的との直接の結びつきは弱い場合があります。総合的な追い風を受ける方位として、普段の外出や気分転換に使うのが向いています。目的に沿った大切な用事は、用神の門が入る方位の点数も確かめ、日や時間帯を変えた盤も見比べてください。総合の目的には用神がないため、この読みは総合の最良方位にも当てはまります。"
                + "運用のヒントとして、用神が入らない最良方位は、目的別の用事より、普段の散策や気分転換に活かしましょう。目的を決めて動く場合は、目的別の採点に切り替えて、改めて方位を選び直してください。"));

            // Returned as a concrete List but reachable from outside only through the read-only
            // Entries property.
            return list;
        }
    }
}
