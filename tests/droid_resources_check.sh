#!/usr/bin/env bash
# Checks Galtetec.Droid/Resources with aapt as Xamarin.Android would build them, that every
# Resource.<Kind>.<Name> the Droid code uses has an entry in the generated R.java, and that every
# asset the code opens is there.
set -euo pipefail
cd "$(dirname "$0")/../Galtetec.Droid"
FW=${FRAMEWORK_RES:-/usr/share/android-framework-res/framework-res.apk}
tmp=$(mktemp -d); trap 'rm -rf "$tmp"' EXIT

# Xamarin lower-cases resource file names before aapt sees them.
mkdir -p "$tmp/res" "$tmp/gen"
(cd Resources && find . -type f) | while read -r f; do
	d="$tmp/res/$(dirname "$f")"; mkdir -p "$d"
	cp "Resources/$f" "$d/$(basename "$f" | tr A-Z a-z)"
done
aapt package -f -m -M Properties/AndroidManifest.xml -S "$tmp/res" -I "$FW" -J "$tmp/gen"
R=$(find "$tmp/gen" -name R.java)

# R.java entries as kind.name; file-based kinds compare lower-cased.
files='^(layout|drawable|menu|anim|animator|xml|raw|mipmap|interpolator|transition|font)$'
awk -v f="$files" '/public static final class/ { k = $5 } /public static final int/ { split($5, a, "="); n = a[1]; if (k ~ f) n = tolower(n); print k "." n }' "$R" | sort -u > "$tmp/have"
grep -rhoE '(^|[^.[:alnum:]_])Resource\.[A-Z][a-z]+\.[A-Za-z_][A-Za-z0-9_]*' --include='*.cs' . |
	sed -E 's/^.*Resource\.//' | sort -u | while IFS=. read -r kind name; do
	case $kind in
		Animation) k=anim ;; Dimension) k=dimen ;; Attribute) k=attr ;; *) k=$(echo "$kind" | tr A-Z a-z) ;;
	esac
	n=$name; [[ $k =~ $files ]] && n=$(echo "$name" | tr A-Z a-z)
	grep -qxF "$k.$n" "$tmp/have" || echo "Resource.$kind.$name"
done > "$tmp/missing"

# Every asset path the code opens (Typeface.CreateFromAsset, Assets.Open…) is a file under Assets/.
grep -rhoE '(CreateFromAsset|Assets\.Open[A-Za-z]*)\([^")]*"[^"]+"' --include='*.cs' . | sed -E 's/.*"([^"]+)"$/\1/' | sort -u |
	while read -r a; do [ -f "Assets/$a" ] || echo "Assets/$a"; done >> "$tmp/missing"

if [ -s "$tmp/missing" ]; then
	echo "Missing Android resources or assets:"; cat "$tmp/missing"; exit 1
fi
echo "Android resources: all $(grep -rhoE '(^|[^.[:alnum:]_])Resource\.[A-Z][a-z]+\.[A-Za-z0-9_]+' --include='*.cs' . | sed -E 's/^.*Resource\.//' | sort -u | wc -l) names found"
